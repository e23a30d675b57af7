/*
 * Plays recorded steps back on the live board and tray. CompleteObservable signals that the
 * current step is done and the next may run. GenBlock signals at once. MovePiece signals only when
 * its tween has ended and TableManager reports the placed piece through AddBlockPieceObservable.
 * While IsPause is true the signal is held back, and setting it back to false sends one new signal
 * so playback resumes.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;

namespace PuzzleBlock
{
    public class ReplayExecutor : IExecutor
    {
        private readonly TableManager _tableManager;
        private readonly BlockPiecesManager _blockPiecesManager;

        public BoolReactiveProperty IsPause { get; }
        public IObservable<Unit> CompleteObservable { get; }

        private readonly Subject<Unit> _completeSubject;
        private readonly IDisposable _addBlockPieceSubcribe;

        public ReplayExecutor(TableManager tableManager, BlockPiecesManager blockPiecesManager)
        {
            _tableManager = tableManager;
            _blockPiecesManager = blockPiecesManager;
            _completeSubject = new Subject<Unit>();
            CompleteObservable = _completeSubject.AsObservable();
            // Any piece that TableManager finishes placing, including one moved by MovePiece,
            // advances the replay.
            _addBlockPieceSubcribe = tableManager.AddBlockPieceObservable.Subscribe(AddBlockPieceHandle);
            IsPause = new BoolReactiveProperty(false);
            // A ReactiveProperty sends its current value when subscribed, so this handler already
            // runs once inside the constructor.
            IsPause.AsObservable().DistinctUntilChanged().Subscribe(isPause =>
            {
                if (!isPause)
                {
                    CallNextCommand();
                }
            });
        }

        public void CallNextCommand()
        {
            // While paused, the signal is dropped rather than queued; unpausing sends a single
            // fresh one through the IsPause subscription.
            if(IsPause.Value) return;
            _completeSubject.OnNext(Unit.Default);
        }
        
        public void MovePiece(ReplayMoveStep moveStep)
        {
            // The piece is found by id among the active slots, so if the tray holds the same id
            // twice, the first match moves.
            var blockPiece = _blockPiecesManager.GetBlockPieceByPieceId(moveStep.id);
            var tableCellPosition = _tableManager.GetTableCellPosition(moveStep.index);
            // The piece's target is the cell position minus the offset of its anchor block, so the
            // anchor block lands on the cell rather than the pivot.
            var pieceOffsetPosition = blockPiece.GetPieceOffsetPosition(blockPiece.AnchorX, blockPiece.AnchorY);
            blockPiece.ManualSetPosition();
            blockPiece.PlayBeginDragEffect();
            // The move takes 0.5 s with OutBack easing, which overshoots slightly before settling.
            blockPiece.transform.DOMove(tableCellPosition - pieceOffsetPosition, 0.5f).SetEase(Ease.OutBack).OnComplete(() =>
            {
                // Placement runs only after the tween. Its bool result is not used here; the next
                // step is started by TableManager's placement event.
                _tableManager.AddBlockToTableCell(moveStep.index, blockPiece);
                blockPiece.IsActive = false;
                blockPiece.ClearListReference();
                blockPiece.gameObject.SetActive(false);
                blockPiece.PlayEndDragEffect();
                blockPiece.ManualResetPosition();
            });
        }

        public void GenBlock(ReplayGenBlockStep genBlockStep)
        {
            // Fills the tray from saved ids, an overload that sends no GenerateBlockObservable
            // event; the next step can start at once.
            _blockPiecesManager.GenerateNewBlocks(genBlockStep.ids);
            CallNextCommand();
        }

        private void AddBlockPieceHandle(PieceData pieceData)
        {
            CallNextCommand();
        }
    }
}
