// Stand-in for Google Play Games for Unity (GooglePlayGames, GooglePlayGames.BasicApi): sign-in
// succeeds, reported scores are kept per leaderboard, ShowLeaderboardUI logs them.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        readonly Dictionary<string, List<long>> _scores = new Dictionary<string, List<long>>();

        public static bool DebugLogEnabled { get; set; }
        public static PlayGamesPlatform Instance { get; private set; }

        /// <summary>
        /// The configuration is ignored in this stub, unlike the plugin, which applies it to the
        /// client.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => Instance = new PlayGamesPlatform();

        public static PlayGamesPlatform Activate()
        {
            if (Instance == null) Instance = new PlayGamesPlatform();
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser => this;
        public bool authenticated { get; private set; }

        // Every score reported so far, per leaderboard id, in the order reported.
        public IReadOnlyDictionary<string, IReadOnlyList<long>> Scores =>
            _scores.ToDictionary(p => p.Key, p => (IReadOnlyList<long>)p.Value.ToList());

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            Debug.Log("Google Play Games: signed in");
            callback?.Invoke(true);
        }

        /// <summary>
        /// In this stub every score is kept and reported as a success, even before sign-in; Play
        /// Games keeps only the best score for each player.
        /// </summary>
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!_scores.TryGetValue(board, out var list)) _scores[board] = list = new List<long>();
            list.Add(score);
            callback?.Invoke(true);
        }

        public void ShowLeaderboardUI()
        {
            if (_scores.Count == 0) Debug.Log("Leaderboard: no scores");
            foreach (var board in _scores)
                Debug.Log($"Leaderboard {board.Key}: {string.Join(", ", board.Value.OrderByDescending(s => s))}");
        }
    }
}
