/*
 * Loads a classic game from the shared state and finishes at once. It copies the stored best score
 * into the score manager, builds and shows the table from the saved table state, then deals pieces
 * from the saved indexes.
 */
using SyvoTra;
using Common.FSM;
using UnityEngine;

namespace PuzzleBlock
{
    public class LoadGameClassicAction : BaseGameAction
    {
        private readonly ClassicGameDependency _dependency;
        private readonly SharedClassicGameState _sharedClassicGameState;

        private readonly string _finishString;

        public LoadGameClassicAction(FSMState owner, string finishString, ClassicGameDependency dependency,
            SharedClassicGameState sharedClassicGameState) : base(owner)
        {
            _finishString = finishString;
            _dependency = dependency;
            _sharedClassicGameState = sharedClassicGameState;
        }

        public override void OnEnter()
        {
            _dependency.scoreManager.BestScore.Value = DataManager.BestScoreClassicGame;
            InitTableState();
            InitBlockPiece();
            Finish(_finishString);
        }

        private void InitTableState()
        {
            _dependency.tableManager.InitTableCell(_sharedClassicGameState.tableState);
            _dependency.tableManager.ShowTableCellSequence();
        }
        
        private void InitBlockPiece()
        {
            _dependency.blockPiecesManager.GenerateNewBlocks(_sharedClassicGameState.blockPieceIndexes);
            // When the saved indexes give no active piece, as after MakeNewGame nulled them, the
            // parameterless overload deals a new hand.
            if (!_dependency.blockPiecesManager.HaveActiveBlockPiece)
            {
                _dependency.blockPiecesManager.GenerateNewBlocks();
            }
        }
    }
}
