/*
 * Registers three integer defaults with Firebase Remote Config, starts a fetch whose continuation
 * activates whatever arrived, and reads values by key, so GetConfig gives the defaults until a
 * fetch is activated.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.RemoteConfig;

/// <summary>
/// Game settings from Firebase Remote Config; the defaults apply until fetched values are
/// activated.
/// </summary>
public static class RocketRemoteConfig
{
    private static readonly Dictionary<string, object> _defaults = new Dictionary<string, object>
    {
        { "play_time_show_ads", 3 },
        { "ads_number", 3 },
        { "vs_play_time", 120 }
    };

    public static void RemoteConfigFirebaseInit()
    {
        FirebaseRemoteConfig.SetDefaults(_defaults);
    }

    public static void FetchData()
    {
        // TimeSpan.Zero asks for fresh values rather than cached ones, and the continuation calls
        // ActivateFetched without checking how the fetch task ended.
        FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero).ContinueWith(task => FirebaseRemoteConfig.ActivateFetched(),
            TaskContinuationOptions.ExecuteSynchronously);
    }

    public static ConfigValue GetConfig(string key)
    {
        return FirebaseRemoteConfig.GetValue(key);
    }
}
