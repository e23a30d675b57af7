/*
 * Runs a three-step scripted tutorial as an FSM action. It loads a tutorial canvas and builds each
 * step's board and pieces from the canvas's step data. Each step shows a message and the guiding
 * hand, and the hand is hidden while dragging. Placing a piece in steps 0 and 1 clears the table
 * with an animation and starts the next step after a delay. A placement in step 2 marks the
 * tutorial complete and finishes with the given transition string.
 */
using SyvoTra;
using System;
using System.Collections.Generic;
using Common.FSM;
using UniRx;
using UnityEngine;

namespace PuzzleBlock
{
    public class TutorialGameClassicAction : BaseGameAction
    {
        private readonly ClassicGameDependency _dependency;
        private readonly SharedClassicGameState _sharedClassicGameState;
        private readonly CompositeDisposable _disposables;

        private readonly string _finishString;

        /// <summary>
        /// Cells activated for step 1; the list is emptied when that step ends.
        /// </summary>
        private readonly List<int> _indexList = new List<int>();

        private TurtorialManager _tutorialManager;

        /// <summary>
        /// Current step, 0 to 2, used as the index into turtorialSteps, which therefore needs at
        /// least three entries.
        /// </summary>
        int tutStep;
        /// <summary>
        /// These two subscriptions are kept apart from _disposables because that composite is
        /// cleared between steps; they last until OnExit.
        /// </summary>
        private IDisposable _addBlockPieceSubscription;
        private IDisposable _clearLineSubscription;

        public TutorialGameClassicAction(FSMState owner, string finishString, ClassicGameDependency dependency, SharedClassicGameState sharedClassicGameState) : base(owner)
        {
            _finishString = finishString;
            _dependency = dependency;
            _sharedClassicGameState = sharedClassicGameState;
            _disposables = new CompositeDisposable();
        }

        public override void OnEnter()
        {
            _addBlockPieceSubscription = _dependency.tableManager.AddBlockPieceObservable
                .Subscribe(OnAddBlockPieceSuccessEvent);
            _clearLineSubscription = _dependency.tableManager.ClearLineObservable
                .Subscribe(OnClearRowAndColumnEvent);

            _dependency.scoreManager.BestScore.Value = DataManager.BestScoreClassicGame;
            _tutorialManager = UnityEngine.Object.Instantiate(Resources.Load<TurtorialManager>("Tutorials/TutorialGameClassicCanvas"));
            // The music is paused first and then started.
            _sharedClassicGameState.SetMuiscPauseState(true);
            _sharedClassicGameState.musicInstance.start();

            DraggingInput.CanDrag.Value = true;
            BeginTut();
        }

        private void BeginDragHandle(Unit unit)
        {
            _tutorialManager.SetActiveHand(false);
        }

        private void EndDragHandle(Unit unit)
        {
            _tutorialManager.SetActiveHand(true);
        }

        private void BeginTut()
        {
            // Drag handlers are subscribed each time a step begins.
            DraggingInput.beginDragObservable.Subscribe(BeginDragHandle).AddTo(_disposables);
            DraggingInput.endDragObservable.Subscribe(EndDragHandle).AddTo(_disposables);

            InitTableState(_tutorialManager.turtorialSteps[tutStep].tableSerializedState.tableState);
            InitBlockPiece(_tutorialManager.turtorialSteps[tutStep].pieceDatas);


            switch (tutStep)
            {
                case 0:
                    _tutorialManager.ShowMessage("Drag the block to table!");
                    break;
                case 1:
                    _tutorialManager.ShowMessage("Complete line to clear blocks!");
                    // Step 1 activates cell 25 and shows the guide for the first piece at that
                    // cell. The hand is switched to its second animation.
                    _indexList.Add(25);
                    _dependency.tableManager.SetActiveTableCells(_indexList, true);
                    _dependency.tableManager.ShowGuideMove(_indexList[0], _dependency.blockPiecesManager.blockPieceList[0]);
                    _tutorialManager.SetActiveHand(true);
                    _tutorialManager.PlaySecondAnim();
                    break;
                case 2:
                    _tutorialManager.ShowMessage("Get highest score. Good Luck!");
                    _tutorialManager.SetActiveHand(false);
                    break;

            }
        }

        public override void OnExit()
        {
            // Clears the drag handlers and any pending step timer, disposes the table
            // subscriptions and destroys the canvas.
            _disposables.Clear();
            _addBlockPieceSubscription.Dispose();
            _clearLineSubscription.Dispose();
            if (_tutorialManager != null)
                UnityEngine.Object.Destroy(_tutorialManager.gameObject);
        }

        private void OnClearRowAndColumnEvent(Tuple<int, Vector3> value)
        {
            var clearCount = value.Item1;
            var position = value.Item2;
            // Zero cleared lines adds nothing.
            if (clearCount < 1) return;

            _dependency.scoreManager.AddScore(_dependency.scoreDatabase.GetScoreForClearLine(clearCount));

            MusicManager.PlayEventOneShot(_sharedClassicGameState.collectEvent);
            _dependency.effectManager.PutPriaseEffect(clearCount, position);
        }

        private void OnAddBlockPieceSuccessEvent(PieceData pieceData)
        {
            MusicManager.PlayEventOneShot(_sharedClassicGameState.dropEvent);
            _dependency.scoreManager.AddScore(_dependency.scoreDatabase.GetScoreForPieces(pieceData.PieceCount));

            switch (tutStep)
            {
                case 0:
                    // The step is advanced before the timer, so the delayed BeginTut loads the
                    // next step. Clearing _disposables drops the drag handlers first. The delay is
                    // the table clear duration plus 0.25 s, so a 0.8 s clear gives 1.05 s.
                    tutStep++;
                    _disposables.Clear();
                    var delay = _dependency.tableManager.ClearTableSequence() + 0.25f;
                    MusicManager.PlayEventOneShot(_sharedClassicGameState.retryEvent);
                    Observable.Timer(TimeSpan.FromSeconds(delay)).Subscribe(_ =>
                   {
                       BeginTut();
                   }).AddTo(_disposables);
                    _tutorialManager.SetActiveHand(false);
                    break;
                case 1:
                    tutStep++;
                    // Unlike step 0, _disposables is not cleared here, so the drag handlers from
                    // step 1 stay subscribed alongside those BeginTut adds.
                    delay = _dependency.tableManager.ClearTableSequence() + 0.25f;
                    MusicManager.PlayEventOneShot(_sharedClassicGameState.retryEvent);
                    Observable.Timer(TimeSpan.FromSeconds(delay)).Subscribe(_ =>
                   {
                       BeginTut();
                   }).AddTo(_disposables);
                    _tutorialManager.SetActiveHand(false);
                    _indexList.Clear();
                    _dependency.tableManager.SetActiveTableCells(_indexList, false);
                    break;
                case 2:
                    // Pieces are refilled if none remain before the tutorial is marked complete
                    // and the state finishes.
                    if (!_dependency.blockPiecesManager.HaveActiveBlockPiece)
                    {
                        _dependency.blockPiecesManager.GenerateNewBlocks();
                    }
                    DataManager.IsCompleteTutorial = true;
                    Finish(_finishString);
                    break;

            }

        }

        private void InitTableState(TableState tableState)
        {
            _dependency.tableManager.InitTableCell(tableState);
            // The table is initialised from the step's state before its cells are shown.
            _dependency.tableManager.ShowTableCellSequence();
        }

        private void InitBlockPiece(PieceData[] blockPieces)
        {
            _dependency.blockPiecesManager.GenerateNewBlocks(blockPieces);
            // If the step's pieces leave none active, for example with an empty array, the default
            // generation runs instead.
            if (!_dependency.blockPiecesManager.HaveActiveBlockPiece)
            {
                _dependency.blockPiecesManager.GenerateNewBlocks();
            }
        }
    }
}
