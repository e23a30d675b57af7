/*
 * Shows the continue panel one second after entry, with the music paused. Continuing counts the
 * continue, asks for a help block that has a legal placement, and finishes toward the start-game
 * transition. Declining stops the music with a fade-out and finishes toward the end-game
 * transition.
 */
using System;
using Common.FSM;
using FMODUnity;
using UniRx;

namespace PuzzleBlock
{
    public class ContinueGameClassicAction : BaseGameAction
    {
        private readonly ClassicGameDependency _dependency;
        private readonly SharedClassicGameState _sharedClassicGameState;
        private readonly CompositeDisposable _disposables;

        private readonly string _endGameString;
        private readonly string _startGameString;

        public ContinueGameClassicAction(FSMState owner, string startGameString, string endGameString, 
            ClassicGameDependency dependency, SharedClassicGameState sharedClassicGameState) : base(owner)
        {
            _endGameString = endGameString;
            _startGameString = startGameString;
            _dependency = dependency;
            _sharedClassicGameState = sharedClassicGameState;

            _disposables = new CompositeDisposable();
        }

        public override void OnEnter()
        {

            _sharedClassicGameState.escapeKeyObservable.Subscribe(OnNext).AddTo(_disposables);

            _sharedClassicGameState.SetMuiscPauseState(true);
            _sharedClassicGameState.continuePanel.Init(OnEnd, OnContinue);

            Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                _sharedClassicGameState.continuePanel.Show();
            });
        }

        private void OnNext(long l)
        {
        }

        public override void OnExit()
        {
            // Clear disposes the escape-key subscription but leaves the collection usable on the
            // next entry.
            _disposables.Clear();
        }

        

        private void OnContinue()
        {
            // MakeNewGame in the base end action resets this to 0, so it counts the continues
            // within one game.
            _sharedClassicGameState.continueTime++;
            _dependency.blockPiecesManager.GenerateHelpBlock(ValidatePieceData);
            Finish(_startGameString);
        }

        private bool ValidatePieceData(PieceData pieceData)
        {
            // A candidate passes only when the table reports at least one placement for it.
            return _dependency.tableManager.CheckForAvailableMove(pieceData) > 0;
        }

        private void OnEnd()
        {
            _sharedClassicGameState.musicInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            Finish(_endGameString);
        }
    }
}
