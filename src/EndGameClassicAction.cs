/*
 * Ends a classic game: it plays the table's end sequence and the can't-move sound, clears the
 * saved game, and saves and reports a new best score. After the delay that EndTable returns, in
 * seconds, it shows the end panel, counts the play and shows ads. The panel's callback is
 * MakeNewGame.
 */
using SyvoTra;
using System;
using Common.FSM;
using UniRx;

namespace PuzzleBlock
{
    public class EndGameClassicAction : BaseEndGameClassicAction
    {
        private readonly CompositeDisposable _disposables;

        public EndGameClassicAction(FSMState owner, string finishString, ClassicGameDependency dependency,
            SharedClassicGameState sharedClassicGameState) : base(owner, finishString, dependency, sharedClassicGameState)
        {
            _disposables = new CompositeDisposable();
        }

        public override void OnEnter()
        {
            var nextTime = _dependency.tableManager.EndTable();
            MusicManager.PlayEventOneShot(sharedClassicGameState.cantMoveEvent);
            ClearCachedtState();
            // Both scores are read before the best is overwritten, so the panel gets the old best:
            // a score of 120 against a best of 100 stores 120 but shows 120 and 100.
            var currentScore = _dependency.scoreManager.CurrentScore.Value;
            var currentBestScore = _dependency.scoreManager.BestScore.Value;

            if (currentScore > currentBestScore)
            {
                DataManager.BestScoreClassicGame = currentScore;
                GameHelper.ReportScore("YOUR_LEADERBOARD_ID", currentScore, null);
            }

            Observable.Timer(TimeSpan.FromSeconds(nextTime)).Subscribe(_ =>
            {
                sharedClassicGameState.endGamePanel.Show(currentScore, currentBestScore, MakeNewGame);
                SyvoTra.DataManager.PlayGameCount++;
                AdmobAds.Instance.ShowEndGame();
                AdmobAds.Instance.RequestBanner(false);
            }).AddTo(_disposables);
        }

        public override void OnExit()
        {
            // Leaving before the end animation is over cancels the panel; Clear keeps the
            // collection usable for the next game's end.
            _disposables.Clear();
        }
    }
}
