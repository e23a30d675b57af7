/*
 * Restarts a classic game: it starts clearing the table, plays the retry sound and clears the
 * saved game. After the clear sequence plus a quarter second it runs MakeNewGame, counts the play
 * and shows ads.
 */
using System;
using Common.FSM;
using UniRx;

namespace PuzzleBlock
{
    public class RetryGameClassicAction : BaseEndGameClassicAction
    {
        public RetryGameClassicAction(FSMState owner, string finishString, ClassicGameDependency dependency, SharedClassicGameState sharedClassicGameState) : base(owner, finishString, dependency,
            sharedClassicGameState)
        {
        }

        public override void OnEnter()
        {
            // A 0.5 s clear sequence gives a 0.75 s wait.
            var nextTime = _dependency.tableManager.ClearTableSequence() + 0.25f;
            MusicManager.PlayEventOneShot(sharedClassicGameState.retryEvent);
            ClearCachedtState();
            Observable.Timer(TimeSpan.FromSeconds(nextTime)).Subscribe(_ =>
            {
                MakeNewGame();
                SyvoTra.DataManager.PlayGameCount++;
                AdmobAds.Instance.ShowEndGame();
                AdmobAds.Instance.RequestBanner(false);
            });
        }
    }
}
