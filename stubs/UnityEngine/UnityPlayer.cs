// Stand-in for the Unity player loop: the host and the tests call UnityPlayer.Frame() to run one
// frame of simulated time (Start, Update, coroutines, LateUpdate, end of frame, deferred Destroy
// and scene loads), and Pause/Quit for the application messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class UnityPlayer
    {
        /// <summary>
        /// Every frame advances time by exactly this step (e.g. 60 frames make one second), unlike
        /// Unity, whose deltaTime is the measured frame time.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Action> _nextFrame = new List<Action>();

        /// <summary>
        /// Turns a built (inactive) tree into a prefab asset: active, never live, not found by
        /// Find or FindObjectsOfType, and kept across scene loads. Instantiate makes live copies.
        /// </summary>
        public static T MakePrefab<T>(T prefab) where T : Object
        {
            var go = prefab as GameObject ?? ((Component)(Object)prefab).gameObject;
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) GameObject.all.Remove(t.gameObject);
            go.dontDestroy = true;
            go.activeSelf = true;
            return prefab;
        }

        /// <summary>Runs an action at the start of the next frame, as an SDK callback would arrive.</summary>
        public static void NextFrame(Action action) => _nextFrame.Add(action);

        public static void Frame()
        {
            Time.frameCount++;
            Time.deltaTime = Time.unscaledDeltaTime = FrameTime;
            Time.time += FrameTime;
            Time.unscaledTime = Time.fixedTime = Time.time;
            Input.BeginFrame();

            var callbacks = _nextFrame.ToList();
            _nextFrame.Clear();
            callbacks.ForEach(a => a());

            foreach (var behaviour in behaviours.ToList())
            {
                if (!behaviour.live || behaviour.started) continue;
                behaviour.started = true;
                behaviour.Send("Start");
            }
            // FixedUpdate runs exactly once per frame here, unlike Unity, which runs it zero or
            // more times per frame depending on the fixed timestep.
            Each("FixedUpdate");
            Resume(c => c.waitFor is WaitForFixedUpdate);
            Each("Update");
            Resume(c => c.waitFor == null || c.waitFor is WaitForSeconds && Time.time >= c.resumeTime - 0.0001f
                        || c.waitFor is CustomYieldInstruction y && !y.keepWaiting || c.waitFor is Coroutine n && n.done);
            Each("LateUpdate");
            Resume(c => c.waitFor is WaitForEndOfFrame);

            while (destroyQueue.Count > 0)
            {
                var queue = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (var obj in queue)
                {
                    if (obj is GameObject go) go.DestroyNow();
                    else if (obj is Component c) c.DestroyNow();
                    else obj.destroyed = true;
                }
            }
            SceneManagement.SceneManager.LoadPending();
            Input.EndFrame();
        }

        /// <summary>Runs frames until the given simulated seconds have passed.</summary>
        public static void Run(float seconds)
        {
            var end = Time.time + seconds - FrameTime / 2;
            do Frame(); while (Time.time < end);
        }

        public static void Pause(bool isPaused) => Each("OnApplicationPause", isPaused);

        public static void Quit()
        {
            Each("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        static void Each(string message, object argument = null)
        {
            foreach (var behaviour in behaviours.ToList())
                if (behaviour.live && (behaviour.started || message.StartsWith("OnApplication"))) behaviour.Send(message, argument);
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var behaviour in behaviours.ToList())
            {
                foreach (var coroutine in behaviour.coroutines.ToList())
                {
                    if (!coroutine.done && behaviour.live && ready(coroutine)) Step(coroutine);
                }
            }
        }

        internal static void Step(Coroutine coroutine)
        {
            while (coroutine.stack.Count > 0 && !coroutine.done)
            {
                var routine = coroutine.stack.Peek();
                bool moved;
                try
                {
                    moved = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    moved = false;
                    coroutine.stack.Clear();
                }
                if (!moved)
                {
                    if (coroutine.stack.Count > 0) coroutine.stack.Pop();
                    continue;
                }
                var current = routine.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    coroutine.stack.Push(nested);
                    continue;
                }
                coroutine.waitFor = current;
                if (current is WaitForSeconds wait) coroutine.resumeTime = Time.time + wait.seconds;
                if (current is CustomYieldInstruction instruction && !instruction.keepWaiting) continue;
                return;
            }
            coroutine.done = true;
            coroutine.owner.coroutines.Remove(coroutine);
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public class AsyncOperation : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { None, Escape, Menu, Space, Return }

    public struct Touch
    {
        public Vector2 position;
    }

    /// <summary>Device input; the host sets it with the Set* members before the next frame.</summary>
    public static class Input
    {
        static bool _pressed, _wasPressed;
        static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _keysThisFrame = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Always 0, with an empty touches array, unlike Unity, which reports real touches; only
        /// the mouse is simulated.
        /// </summary>
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];

        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetMouseButton(bool pressed) => _pressed = pressed;
        public static void PressKey(KeyCode key) => _keys.Add(key);

        /// <summary>
        /// Only button 0 is simulated; any other button number gives false, unlike Unity, which
        /// tracks the right and middle buttons too.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && _pressed && !_wasPressed;
        public static bool GetMouseButtonUp(int button) => button == 0 && !_pressed && _wasPressed;
        public static bool GetKeyDown(KeyCode key) => _keysThisFrame.Contains(key);

        internal static void BeginFrame()
        {
            _keysThisFrame.Clear();
            _keysThisFrame.UnionWith(_keys);
            _keys.Clear();
        }

        internal static void EndFrame() => _wasPressed = _pressed;
    }

    public enum ThreadPriority { Low, BelowNormal, Normal, High }

    public static class Application
    {
        public static int targetFrameRate { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; }
        public static bool isQuitRequested { get; private set; }

        public static string persistentDataPath =>
            Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ??
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BlockPuzzle");

        /// <summary>
        /// Only logs the url, unlike Unity, which opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            // Only logs and sets isQuitRequested; the program keeps running, unlike Unity, where
            // Quit shuts the player down.
            isQuitRequested = true;
        }

        public static event Action<string, string, LogType> logMessageReceived;

        internal static void Log(string message, string stackTrace, LogType type) => logMessageReceived?.Invoke(message, stackTrace, type);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
            Application.Log(text, "", type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
    }

    /// <summary>
    /// Prefabs are registered by the host; ScriptableObject assets are read from the JSON file at
    /// Resources/&lt;path&gt;.json beside the program.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) =>
            _assets[path] = asset is GameObject prefab ? UnityPlayer.MakePrefab(prefab) : asset;

        public static T Load<T>(string path) where T : Object
        {
            if (_assets.TryGetValue(path, out var asset))
                return asset as T ?? (asset as GameObject)?.GetComponent<T>();
            var file = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!typeof(ScriptableObject).IsAssignableFrom(typeof(T)) || !System.IO.File.Exists(file)) return null;
            var instance = ScriptableObject.CreateInstance(typeof(T));
            JsonUtility.FromJsonOverwrite(System.IO.File.ReadAllText(file), instance);
            instance.name = path;
            _assets[path] = instance;
            typeof(T).GetMethod("OnEnable", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                ?.Invoke(instance, null);
            return (T)(Object)instance;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        static string _pending;
        static Scene _active;

        /// <summary>The host registers how each scene's objects are built.</summary>
        public static void Register(string sceneName, Action build) => _builders[sceneName] = build;

        public static Scene GetActiveScene() => _active;

        public static void LoadScene(string sceneName)
        {
            if (!_builders.ContainsKey(sceneName)) throw new ArgumentException("Scene not registered: " + sceneName);
            _pending = sceneName;
        }

        internal static void LoadPending()
        {
            if (_pending == null) return;
            var name = _pending;
            _pending = null;
            foreach (var go in GameObject.all.Where(g => g.transform.parent == null && !g.dontDestroy).ToList()) go.DestroyNow();
            _active = new Scene { name = name };
            _builders[name]();
        }
    }
}
