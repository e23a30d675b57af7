/*
 * Two terminal Challenger states. Entering End compares the final scores, uploads the player's
 * recorded replay to PlayFab user data, counts the game, shows ads, and opens the end panel whose
 * buttons load the Home scene; Disconnect shows an error box whose OK loads Home.
 */
using System.Collections.Generic;
using Common.FSM;
using PlayFab;
using PlayFab.ClientModels;
using SyvoTra;
using UnityEngine;

namespace PuzzleBlock
{
    /// <summary>
    /// Crowns the higher score, uploads the player's replay for later opponents, and offers Home
    /// or another round.
    /// </summary>
    public class EndGameChallengerAction : BaseGameAction
    {
        private readonly ChallengerGameDependency _dependency;
        private readonly SharedChallengerGameState _sharedChallengerGameState;

        public EndGameChallengerAction(FSMState owner, ChallengerGameDependency dependency,
            SharedChallengerGameState sharedChallengerGameState) : base(owner)
        {
            _dependency = dependency;
            _sharedChallengerGameState = sharedChallengerGameState;
        }

        public override void OnEnter()
        {
            var score = _dependency.scoreManager.CurrentScore.Value;
            var opponentScore = _dependency.opponentScoreManager.CurrentScore.Value;
            _sharedChallengerGameState.waitPanel.SetActive(false);
            _sharedChallengerGameState.outOfMoveWaitPanel.SetActive(false);
            // Strict comparisons: on a draw, e.g. 120 to 120, neither avatar gets the crown.
            _sharedChallengerGameState.playerAvatarView.SetCrownActive(score > opponentScore);
            _sharedChallengerGameState.opponentAvatarView.SetCrownActive(opponentScore > score);

            UploadReplay();
            DataManager.PlayGameCount++;
            AdmobAds.Instance.ShowEndGame();
            AdmobAds.Instance.RequestBanner(false);

            // Same three-way split as the crowns: 150 to 90 gives "You win!", 90 to 150 "You
            // lose!".
            var result = score > opponentScore ? "You win!" : score < opponentScore ? "You lose!" : "Draw!";
            // Home opens the default panel; play again asks Home for the replay panel through
            // Context.defaultHomePanel.
            _sharedChallengerGameState.endGamePanel.Show(result, () => LoadHome(PanelEnum.Home),
                () => LoadHome(PanelEnum.LoadReplay));
        }

        private void UploadReplay()
        {
            var replayJSON = _dependency.recordGameManager.GetReplayJSON();
            // With no recorded replay nothing is sent.
            if (replayJSON == null) return;
            var request = new UpdateUserDataRequest
            {
                Data = new Dictionary<string, string> { { "MyReplay", replayJSON } }
            };
            // Sent without waiting: the end panel is shown whatever the result, which only reaches
            // the log.
            PlayFabClientAPI.UpdateUserData(request, result => Debug.Log("Replay uploaded"),
                error => Debug.LogError(error.GenerateErrorReport()));
        }

        private static void LoadHome(PanelEnum homePanel)
        {
            // Set before the load so the Home scene can read it once it starts.
            Context.defaultHomePanel = homePanel;
            LoadSceneManager.LoadLevelAsyn("Home");
        }
    }

    public class DisconnectGameChallengerAction : BaseGameAction
    {
        public DisconnectGameChallengerAction(FSMState owner) : base(owner)
        {
        }

        public override void OnEnter()
        {
            // No close button and no yes callback: OK's close callback is the single path, and it
            // returns to Home.
            ConfirmBox.Setup().AddMessageYes("Popup", "Internet connection error!", null, "OK",
                () => LoadSceneManager.LoadLevelAsyn("Home")).ShowCloseButton(false);
        }
    }
}
