/*
 * Static game helpers: a spiral walk over a centred grid, a counting text tween, an in-place
 * shuffle, Google Play Games sign-in and leaderboards through Unity's Social API, and PlayFab
 * device login. ReportScore and ShowLeaderBoard go through LoginValidateGPGS, which signs in first
 * when needed and runs their action only on success.
 */
using System;
using DG.Tweening;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleBlock {
    public static class GameHelper {
        /// <summary>
        /// Steps outward from (0,0), turning at each corner, for max(maxRow, maxColumn) squared
        /// steps, and passes only points with |x| &lt;= maxRow/2 and |y| &lt;= maxColumn/2 to
        /// processAction; 3 by 3 gives (0,0), (1,0), (1,1), (0,1), (-1,1), (-1,0), (-1,-1), (0,-1),
        /// (1,-1).
        /// </summary>
        public static void Spiral(int maxRow, int maxColumn, System.Action<int, int> processAction) {
            int x = 0, y = 0; //start at the middle
            int dx = 0, dy = -1;
            int t = Math.Max (maxRow, maxColumn);
            int maxI = t * t;
            for (int i = 0; i < maxI; i++) {
                if ((-maxRow / 2 <= x) && (x <= maxRow / 2) && (-maxColumn / 2 <= y) && (y <= maxColumn / 2)) {
                    processAction?.Invoke (x, y);
                }
                // The x == 1 - y corner sits one step past the diagonal, which moves each lap out
                // to the next ring.
                if (x == y || (x < 0 && x == -y) || (x > 0 && x == 1 - y)) {
                    t = dx;
                    dx = -dy;
                    dy = t;
                }
                x += dx;
                y += dy;
            }
        }

        public static Tweener DoTextAnim(Text visualText, int begin, int end, float duration) {
            // The captured begin holds the tween's current value, so each step updates it and
            // writes it into the text.
            return DOTween.To(() => begin, value => {begin = value; visualText.text = value.ToString();}, end, duration);
        }

        public static void Shuffle<T>(this T[] array) {
            var n = array.Length;
            var rnd = new System.Random();
            while (n > 1) {
                // Swaps a random slot among the first n into index n-1; length 3 gives one swap
                // into index 2, then one into index 1.
                int k = (rnd.Next(0, n) % n);
                n--;
                var value = array[k];
                array[k] = array[n];
                array[n] = value;
            }
        }

        public static void InitGPGS() {
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();

            // Enable debugging output (recommended)
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.DebugLogEnabled = true;
            // Activate the Google Play Games platform
            PlayGamesPlatform.Activate();
        }

        public static void LoginGPGS(System.Action<bool> authenAction) {
            Social.localUser.Authenticate(authenAction);
        }

        /// <summary>
        /// If sign-in fails, nothing is reported and reportAction is never called.
        /// </summary>
        public static void ReportScore(string leaderboard, int score, System.Action<bool> reportAction) {
            LoginValidateGPGS(() => {
                // Report score to Leaderboards
                Social.ReportScore(score, leaderboard, reportAction);
            });
        }

        public static void ShowLeaderBoard() {
            LoginValidateGPGS(Social.ShowLeaderboardUI);
        }

        private static void LoginValidateGPGS(System.Action validateAction) {
            if (Social.localUser.authenticated == false) {
                LoginGPGS(success => {
                    if (success == true) {
                        validateAction?.Invoke();
                    } else {
                        // nothing to do, finish
                        Debug.Log("LoginGPGS : not success");
                    }
                });
            } else {
                validateAction?.Invoke();
            }
        }

        /// <summary>
        /// Succeeds at once if a PlayFab session exists; otherwise it stores the profile in
        /// Context.currentPlayerProfile before calling loginSuccessAction, fetching it with a
        /// second request for new accounts and reading the login result for existing ones. Failures
        /// call loginErrorAction without the error.
        /// </summary>
        public static void LoginPlayFabByDevice(System.Action loginSuccessAction = null , System.Action loginErrorAction = null) {
            if(PlayFab.PlayFabClientAPI.IsClientLoggedIn()){
                loginSuccessAction?.Invoke();
                return;
            }
            var authenRequest = PlayfabUtils.GetPlayfabWithMobileRequest();
            PlayfabUtils.LoginPlayfabWithMobileRequest(authenRequest, result => {
                if(result.NewlyCreated == true){
                    PlayFab.PlayFabClientAPI.GetPlayerProfile(new PlayFab.ClientModels.GetPlayerProfileRequest(){
                        PlayFabId = result.PlayFabId,
                        ProfileConstraints = new PlayFab.ClientModels.PlayerProfileViewConstraints(){ShowAvatarUrl = true}
                    }, resultFinal => {
                        Context.currentPlayerProfile = resultFinal.PlayerProfile;
                        loginSuccessAction?.Invoke();
                    }, error => {
                        loginErrorAction?.Invoke();
                    });
                }else{
                    Context.currentPlayerProfile = result.InfoResultPayload.PlayerProfile;
                    loginSuccessAction?.Invoke();
                }
            }, error => {
                loginErrorAction?.Invoke();
            });
        }
    }
}
