/*
 * Shared base for classic-mode actions that close a game. ClearCachedtState blanks the saved-game
 * fields on DataManager. MakeNewGame then wipes the in-memory shared state, resets the score,
 * refreshes block sprites and finishes toward the stored transition. The shown subclasses call
 * ClearCachedtState on entry and MakeNewGame later.
 */
using SyvoTra;
using Common.FSM;
using UnityEngine;

namespace PuzzleBlock
{
    public class BaseEndGameClassicAction : BaseGameAction
    {
        protected readonly ClassicGameDependency _dependency;
        protected readonly SharedClassicGameState sharedClassicGameState;

        private readonly string _finishString;

        public BaseEndGameClassicAction(FSMState owner, string finishString, ClassicGameDependency dependency,
            SharedClassicGameState sharedClassicGameState) : base(owner)
        {
            _dependency = dependency;
            this.sharedClassicGameState = sharedClassicGameState;
            _finishString = finishString;
        }

        protected void MakeNewGame()
        {
            // LoadGameClassicAction passes these null values to InitTableCell and
            // GenerateNewBlocks, so the next load builds a new game.
            sharedClassicGameState.tableState = null;
            sharedClassicGameState.blockPieceIndexes = null;
            sharedClassicGameState.continueTime = 0;
            _dependency.scoreManager.ResetScore();
            _dependency.blockPiecesManager.GenerateNewSpriteForBlock();
            Finish(_finishString);
        }

        protected void ClearCachedtState()
        {
            DataManager.CurrentSavedBlockPieceClassicGame = null;
            DataManager.CurrentSavedTableStateClassicGame = null;
            DataManager.CurrentSavedScoreClassicGame = 0;
            DataManager.CurrentSavedContinueClassicGame = 0;
        }
    }
}
