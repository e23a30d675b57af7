// Stand-in for Firebase Remote Config (Firebase.RemoteConfig): the stand-in server has no remote
// values, so a fetch completes at once and the defaults stay in force.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
    public struct ConfigValue
    {
        readonly string _value;
        internal ConfigValue(string value) { _value = value; }

        public string StringValue => _value;

        public double DoubleValue => double.Parse(_value, CultureInfo.InvariantCulture);
    }

    public static class FirebaseRemoteConfig
    {
        static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>();

        public static void SetDefaults(IDictionary<string, object> defaults)
        {
            Defaults.Clear();
            foreach (var pair in defaults) Defaults[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
        }

        public static ConfigValue GetValue(string key) => new ConfigValue(Defaults[key]);

        public static Task FetchAsync(TimeSpan cacheExpiration) => Task.CompletedTask;

        // Nothing was fetched, so nothing is activated.
        public static bool ActivateFetched() => false;
    }
}
