// Stand-in for UnityEngine's JsonUtility (fields only), PlayerPrefs (a JSON file under
// Application.persistentDataPath), SystemInfo, WWW (real HTTP through HttpClient, honouring
// http_proxy) and Social (UnityEngine.SocialPlatforms).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    /// <summary>Like Unity's: public and [SerializeField] fields only, never properties.</summary>
    public static class JsonUtility
    {
        class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) =>
                type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)))
                    .Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, Settings);

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) =>
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values => _values ?? (_values = File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
            : new Dictionary<string, object>());

        static T Get<T>(string key, T defaultValue) =>
            Values.TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T)) : defaultValue;

        static void Set(string key, object value)
        {
            // The value is written to disk on every set, delete and clear, unlike Unity, which
            // writes PlayerPrefs only on Save or when the application quits.
            Values[key] = value;
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier =>
            Environment.GetEnvironmentVariable("UNITY_DEVICE_ID") ?? "device-" + Environment.MachineName;
        /// <summary>
        /// Always "Console" in this stub, unlike Unity, which reports the actual device's model.
        /// </summary>
        public static string deviceModel => "Console";
    }

    public class WWWForm
    {
        public Dictionary<string, string> headers { get; } = new Dictionary<string, string>();
        public byte[] data { get; } = new byte[0];
    }

    /// <summary>
    /// Real HTTP through HttpClient; the standard http_proxy setting applies. The request is made
    /// when the object is built, so it is done by the time the caller first looks.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static HttpClient _client;

        static HttpClient Client
        {
            get
            {
                if (_client != null) return _client;
                var proxy = Environment.GetEnvironmentVariable("http_proxy");
                var handler = new HttpClientHandler { UseProxy = proxy != null, Proxy = proxy == null ? null : new WebProxy(proxy) };
                return _client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(3) };
            }
        }

        public WWW(string url) : this(url, null, new Dictionary<string, string>()) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, new Dictionary<string, string>()) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                foreach (var header in headers ?? new Dictionary<string, string>()) request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using (var response = Client.SendAsync(request).GetAwaiter().GetResult())
                {
                    bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    responseHeaders = response.Headers.ToDictionary(h => h.Key.ToUpperInvariant(), h => string.Join(",", h.Value));
                    if (!response.IsSuccessStatusCode) error = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
                bytes = new byte[0];
                responseHeaders = new Dictionary<string, string>();
            }
        }

        public string url { get; }
        public bool isDone => true;
        public float progress => 1;
        public string error { get; }
        public byte[] bytes { get; }
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
        public Dictionary<string, string> responseHeaders { get; }
        public AssetBundle assetBundle => null;
        /// <summary>
        /// Each read gives a new blank 1x1 texture named after the url; unlike Unity's WWW, the
        /// downloaded bytes are never decoded into an image.
        /// </summary>
        public Texture2D texture => new Texture2D(1, 1) { name = url };
        public override bool keepWaiting => !isDone;
        public void Dispose() { }

        /// <summary>
        /// No cache is kept, and the version, hash and crc are ignored: every overload downloads
        /// again, unlike Unity, which reuses a cached bundle.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) => new WWW(url);
    }

    /// <summary>Hands on to Social.Active, the platform that the game activates.</summary>
    public static class Social
    {
        /// <summary>
        /// Null until the game sets it, so localUser and the other members throw until then; Unity
        /// supplies a default platform.
        /// </summary>
        public static ISocialPlatform Active { get; set; }
        public static ILocalUser localUser => Active.localUser;
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowLeaderboardUI();
    }
}
