using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using PuzzleBlock;
using Stubs;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts a scene the way the host does, on a fresh save in a temp folder, with the loopback
    /// internet up, and keeps the game's log.
    /// </summary>
    public static class Game
    {
        public static readonly List<string> Log = new List<string>();
        public static readonly InternetResponder Internet;

        static Game()
        {
            var folder = Path.Combine(Path.GetTempPath(), "block-puzzle-tests");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + (20000 + Environment.ProcessId % 20000));
            Internet = new InternetResponder(InternetResponder.PortFromProxy());
            Application.logMessageReceived += (message, stack, type) => Log.Add(message);
        }

        public static void Start(string scene, Action save = null)
        {
            Internet.Start();
            // A test that quit the app leaves UniRx's dispatcher quitting; a new run starts without.
            typeof(UniRx.MainThreadDispatcher).GetField("isQuitting", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            // Leaving the last test's scene saves its game, so that comes first.
            UnityEngine.SceneManagement.SceneManager.Register("Empty", () => { });
            UnityEngine.SceneManagement.SceneManager.LoadScene("Empty");
            UnityPlayer.Frame();
            PlayerPrefs.DeleteAll();
            PlayFab.PlayFabClientAPI.ForgetAllCredentials();
            PlayFab.Internal.PlayFabServer.Reset(1);
            save?.Invoke();
            UnityEngine.Random.InitState(7);
            Log.Clear();
            Program.Start(scene);
        }

        /// <summary>A new run's ad wrapper (its counter starts afresh), with its first interstitial loaded.</summary>
        public static void FreshAds()
        {
            typeof(AdmobAds).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            AdmobAds.Instance.HideBanner();
            Run(2.5f);
        }

        public static void Run(float seconds) => UnityPlayer.Run(seconds);

        public static string View => Program.View();

        public static string Board(string table = "Table")
        {
            var lines = View.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            var start = lines.IndexOf($"[{table}]") + 1;
            return string.Join("\n", lines.Skip(start).Take(8));
        }

        public static T Find<T>(string name) where T : Component =>
            UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);

        public static string Text(string name) => Find<UnityEngine.UI.Text>(name)?.text;
    }
}
