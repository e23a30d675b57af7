/*
 * Static properties over PlayerPrefs, one key each: counts, scores and flags as ints, volumes as
 * floats, and the saved classic game as strings. Getters read the store on every access and
 * setters write at once, so nothing is cached here. A missing key reads as 0 for ints, 1 for the
 * volumes, and null for the saved board and pieces.
 */
using System;
using System.Linq;
using PuzzleBlock;
using UnityEngine;

namespace SyvoTra
{
    /// <summary>
    /// Everything the game keeps between runs, in PlayerPrefs.
    /// </summary>
    public static class DataManager
    {
        private const string PLAY_GAME_COUNT = "PlayGameCount";
        private const string REMOVE_ADS = "RemoveAds";
        private const string BEST_SCORE_CLASSIC = "BestScoreClassicGame";
        private const string SAVED_TABLE_CLASSIC = "SavedTableStateClassicGame";
        private const string SAVED_BLOCK_PIECE_CLASSIC = "SavedBlockPieceClassicGame";
        private const string SAVED_SCORE_CLASSIC = "SavedScoreClassicGame";
        private const string SAVED_CONTINUE_CLASSIC = "SavedContinueClassicGame";
        private const string MUSIC_VOLUME = "MusicVolume";
        private const string EFFECT_VOLUME = "EffectVolume";
        private const string COMPLETE_TUTORIAL = "CompleteTutorial";

        public static int PlayGameCount
        {
            // A missing key reads 0; EndGameChallengerAction adds one per finished Challenger
            // round.
            get { return PlayerPrefs.GetInt(PLAY_GAME_COUNT); }
            set { PlayerPrefs.SetInt(PLAY_GAME_COUNT, value); }
        }

        /// <summary>
        /// The stored purchase flag; this game has no purchase that sets it.
        /// </summary>
        public static bool ISRemoveAds()
        {
            return PlayerPrefs.GetInt(REMOVE_ADS) == 1;
        }

        public static int BestScoreClassicGame
        {
            get { return PlayerPrefs.GetInt(BEST_SCORE_CLASSIC); }
            set { PlayerPrefs.SetInt(BEST_SCORE_CLASSIC, value); }
        }

        /// <summary>
        /// Null when no game is saved; setting null clears the saved board.
        /// </summary>
        public static TableState CurrentSavedTableStateClassicGame
        {
            get
            {
                // The board is stored as JsonUtility JSON and parsed anew on each read, so each
                // read gives a new object.
                return PlayerPrefs.HasKey(SAVED_TABLE_CLASSIC)
                    ? JsonUtility.FromJson<TableState>(PlayerPrefs.GetString(SAVED_TABLE_CLASSIC))
                    : null;
            }
            set
            {
                // Null deletes the key, so HasKey in the getter is what tells a saved game from
                // none.
                if (value == null) PlayerPrefs.DeleteKey(SAVED_TABLE_CLASSIC);
                else PlayerPrefs.SetString(SAVED_TABLE_CLASSIC, JsonUtility.ToJson(value));
            }
        }

        public static int[] CurrentSavedBlockPieceClassicGame
        {
            get
            {
                // Stored as a comma list: {3, 0, 7} is written as "3,0,7" and read back as the
                // same array.
                return PlayerPrefs.HasKey(SAVED_BLOCK_PIECE_CLASSIC)
                    ? PlayerPrefs.GetString(SAVED_BLOCK_PIECE_CLASSIC).Split(',').Select(int.Parse).ToArray()
                    : null;
            }
            set
            {
                if (value == null) PlayerPrefs.DeleteKey(SAVED_BLOCK_PIECE_CLASSIC);
                else PlayerPrefs.SetString(SAVED_BLOCK_PIECE_CLASSIC, string.Join(",", value));
            }
        }

        /// <summary>
        /// Unlike the board and pieces, score and continue count read 0 when nothing is saved.
        /// </summary>
        public static int CurrentSavedScoreClassicGame
        {
            get { return PlayerPrefs.GetInt(SAVED_SCORE_CLASSIC); }
            set { PlayerPrefs.SetInt(SAVED_SCORE_CLASSIC, value); }
        }

        public static int CurrentSavedContinueClassicGame
        {
            get { return PlayerPrefs.GetInt(SAVED_CONTINUE_CLASSIC); }
            set { PlayerPrefs.SetInt(SAVED_CONTINUE_CLASSIC, value); }
        }

        public static float MusicVoume
        {
            // Volumes default to 1 when never set.
            get { return PlayerPrefs.GetFloat(MUSIC_VOLUME, 1); }
            set { PlayerPrefs.SetFloat(MUSIC_VOLUME, value); }
        }

        public static float EffectVoume
        {
            get { return PlayerPrefs.GetFloat(EFFECT_VOLUME, 1); }
            set { PlayerPrefs.SetFloat(EFFECT_VOLUME, value); }
        }

        public static bool IsCompleteTutorial
        {
            // Stored as 1 or 0; any other stored int reads as false.
            get { return PlayerPrefs.GetInt(COMPLETE_TUTORIAL) == 1; }
            set { PlayerPrefs.SetInt(COMPLETE_TUTORIAL, value ? 1 : 0); }
        }
    }
}
