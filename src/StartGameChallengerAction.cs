/*
 * Runs a versus round: the player plays on one table while an opponent's recorded game replays on
 * a second table. ReplayGameManager parses the replay JSON into commands with per-step delays,
 * scores the opponent table from its events and exposes actionStream, which releases the steps in
 * order. StartGameChallengerAction wires input and UI, deals the player's hand, starts recording,
 * subscribes to the replay, and runs a countdown clock and a connection check. The round ends in
 * four ways: when the replay is over and the player is stuck or out of time, when a stuck player
 * is overtaken by the opponent's score, or, through the disconnect transition, when the connection
 * check fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using System.Linq;
using Common.FSM;
using FMODUnity;
using Random = UnityEngine.Random;

namespace PuzzleBlock
{
    public class ReplayGameManager
    {
        private readonly CompositeDisposable _disposables;
        
        private readonly string _endGameString;
        private readonly string _retryString;
        private readonly string _continueString;

        private readonly List<int> _delayTimeList;
        private readonly GameReplay _gameReplay;
        private readonly ChallengerGameDependency _dependency;

        private readonly string _collectEvent;
        private readonly string _praiseEvent;

        /// <summary>
        /// BeginReplay builds this by chaining one timer per step; null means no timer has been
        /// chained yet.
        /// </summary>
        private IObservable<long> _delayTimeObservale;
        private IObservable<IReplayCommand> _commandObservable;
        public IObservable<IReplayCommand> actionStream;

        public ReplayGameManager(ChallengerGameDependency dependency,
            string collectEvent, string praiseEvent)
        {
            _dependency = dependency;
            _collectEvent = collectEvent;
            _praiseEvent = praiseEvent;

            _gameReplay = new GameReplay();
            _delayTimeList = new List<int>();
            _disposables = new CompositeDisposable();
        }
        
        /// <summary>
        /// Counting also grays every opponent piece that has no placement, as a side effect.
        /// </summary>
        public int TotalAvailableMove => CheckForAvailableMove(_dependency.opponentblockPiecesManager.blockPieceList);
        
        public void Init(string replayJsonData)
        {
            // A second Init starts over: the last replay's subscriptions, steps and delays go.
            Clear();
            _gameReplay.stepList.Clear();
            _delayTimeList.Clear();
            // BeginReplay chains onto this field, so without the reset a second Init would start
            // with the previous replay's delays.
            _delayTimeObservale = null;

            _dependency.opponentTableManager.AddBlockPieceObservable
                .Subscribe(OnAddBlockPieceSuccessEvent).AddTo(_disposables);

            _dependency.opponentTableManager.ClearLineObservable
                .Subscribe(OnClearRowAndColumnEvent).AddTo(_disposables);

            ParseGameReplay(replayJsonData);
            InitTableState();
            BeginReplay();
        }

        public void Clear()
        {
            _disposables.Clear();
        }

        private void InitTableState()
        {
            _dependency.opponentTableManager.InitTableCell(null);
            _dependency.opponentTableManager.ShowTableCellSequence();
        }
        
        private void BeginReplay()
        {
            _commandObservable = _gameReplay.stepList.ToObservable();
            foreach (var delayTime in _delayTimeList)
            {
                var timer = Observable.Timer(TimeSpan.FromMilliseconds(delayTime));
                _delayTimeObservale = _delayTimeObservale == null ? timer : _delayTimeObservale.Concat(timer);
            }

            if (_delayTimeObservale == null)
            {
                _delayTimeObservale = Observable.Empty<long>();
            }

            var completeObservable =  _dependency.replayExecutor.CompleteObservable;
            // Zip pairs the nth command with the nth delay and the nth completion signal, so a
            // step runs only when its timer and the executor are both ready. Concat starts each
            // timer only after the previous one ends, so the delays add up: delays of 500 and 300
            // ms let step 2 run no earlier than 800 ms after subscription. With no steps the
            // stream completes without emitting.
            actionStream = Observable.Zip(_commandObservable, _delayTimeObservale, completeObservable,
                (command, _, __) => command);
        }

        private void ParseGameReplay(string input)
        {
            // A null wrapper leaves the replay empty and only deals the opponent a hand, so the
            // resulting stream completes at once.
            var gameReplayWrap = JsonUtility.FromJson<GameReplayJsonWrap>(input);
            if (gameReplayWrap == null)
            {
                _gameReplay.stepList.Clear();
                _delayTimeList.Clear();
                _dependency.opponentblockPiecesManager.GenerateNewBlocks();
                return;
            }
            
            foreach (var warpData in gameReplayWrap.warpList)
            {
                IReplayCommand command = null;
                // Unknown types are skipped. A command and its delay are always added together, so
                // the two lists stay the same length and each command is zipped with its own
                // delay.
                switch (warpData.type)
                {
                    case "Move":
                        command = new ReplayMoveCommand(JsonUtility.FromJson<ReplayMoveStep>(warpData.data));
                        break;
                    case "GenBlock":
                        command = new ReplayGenBlockCommand(JsonUtility.FromJson<ReplayGenBlockStep>(warpData.data));
                        break;
                }
                
                if (command == null)
                {
                    continue;
                }
                
                _gameReplay.stepList.Add(command);
                _delayTimeList.Add(command.GetDelayTime());
            }
        }

        /// <summary>
        /// Scores the opponent's line clears. Sounds need two or more lines and praise needs three
        /// or more, so a 3-line clear plays the collect sound at once and the praise sound 0.25 s
        /// later.
        /// </summary>
        private void OnClearRowAndColumnEvent(Tuple<int, Vector3> value)
        {
            var clearLineCount = value.Item1;
            var tableCell = value.Item2;

            if (clearLineCount < 1)
            {
                return;
            }
            
            _dependency.opponentScoreManager.AddScore(_dependency.scoreDatabase.GetScoreForClearLine(clearLineCount));
            _dependency.effectManager.PutPriaseEffect(clearLineCount, tableCell);
            
            if (clearLineCount > 1)
            {
                MusicManager.PlayEventOneShot(_collectEvent);
            }

            if (clearLineCount > 2)
            {
                Observable.Timer(TimeSpan.FromSeconds(0.25)).Subscribe(_ =>
                {
                    MusicManager.PlayEventOneShot(_praiseEvent);
                });
            }
        }
        
        private void OnAddBlockPieceSuccessEvent(PieceData pieceData)
        {
            _dependency.opponentScoreManager.AddScore(_dependency.scoreDatabase.GetScoreForPieces(pieceData.PieceCount));
            // Called for its side effect of graying the opponent pieces that have no placement
            // left.
            CheckForAvailableMove(_dependency.opponentblockPiecesManager.blockPieceList);
        }
        
        /// <summary>
        /// Sums the placement counts the opponent table reports for each piece and grays any piece
        /// with zero: counts of 0, 2 and 1 return 3 and gray the first piece.
        /// </summary>
        private int CheckForAvailableMove(List<BlockPiece> blockPieceList)
        {
            var availableCount = 0;
            for (var i = 0; i < blockPieceList.Count; i++)
            {
                var canFillPieceCount = _dependency.opponentTableManager.CheckForAvailableMove(blockPieceList[i].CurrentPieceData);
                blockPieceList[i].DoGrayBlock(canFillPieceCount == 0);
                availableCount += canFillPieceCount;
            }

            return availableCount;
        }
    }
    
    /// <summary>
    /// State-machine action for the player's side of the round; every subscription and timer it
    /// adds to _disposables ends on OnExit.
    /// </summary>
    public class StartGameChallengerAction : BaseGameAction
    {
        private readonly ChallengerGameDependency _dependency;
        private readonly SharedChallengerGameState _sharedChallengerGameState;
        private readonly CompositeDisposable _disposables;

        private readonly string _endGameString;
        private readonly string _disconnectGameString;

        private readonly List<int> _delayTimeList;

        private IObservable<long> _delayTimeObservale;

        private IObservable<IReplayCommand> _commandObservable;

        private IObservable<IReplayCommand> _actionStream;

        /// <summary>
        /// Set when the replay stream completes. Together with _isTimeOut it decides whether a
        /// stuck or timed-out player ends the round now or waits for the other side.
        /// </summary>
        private bool _isReplayComplete;
        private bool _isTimeOut;

        /// <summary>
        /// Custom TimeSpan format in which the colon is escaped as a literal, so 90 seconds shows
        /// as 01:30.
        /// </summary>
        private const string mmSs = @"mm\:ss";

        public StartGameChallengerAction(FSMState owner, ChallengerGameDependency dependency,
            SharedChallengerGameState sharedChallengerGameState, string endGameString, string disconnectGameString) : base(owner)
        {
            _dependency = dependency;
            _sharedChallengerGameState = sharedChallengerGameState;
            _delayTimeList = new List<int>();
            _disposables = new CompositeDisposable();
            _endGameString = endGameString;
            _disconnectGameString = disconnectGameString;
        }

        public override void OnEnter()
        {
            // These subscriptions are made before the table and pieces are set up below, so any
            // events those steps raise are handled.
            _dependency.tableManager.AddBlockPieceObservable
                .Subscribe(OnAddBlockPieceSuccessEvent).AddTo(_disposables);

            _dependency.tableManager.ClearLineObservable
                .Subscribe(OnClearRowAndColumnEvent).AddTo(_disposables);

            _dependency.tableManager.ActiveInputObservable
                .Subscribe(OnActiveInputHandle).AddTo(_disposables);

            _sharedChallengerGameState.pauseButton.OnClickAsObservable()
                .Subscribe(OnPauseHandle).AddTo(_disposables);
            
            _sharedChallengerGameState.escapeKeyObservable.Subscribe(_ =>
            {
                OnBackEventHandle();
            }).AddTo(_disposables);            

            _isReplayComplete = false;
            DraggingInput.CanDrag.Value = true;

            ShowAds();
            InitTableState();
            // Recording starts before InitBlockPiece, so the opening hand is dealt while
            // recording.
            _dependency.recordGameManager.BeginRecord();
            InitBlockPiece();
            StartReplay(Context.replayJSON);
            StartClock();
            CheckInternetConnection();
            PlayMusic();

            // Runs last, once the hand exists, so pieces without a placement are grayed and a
            // stuck start is handled.
            CheckAvailableMove();
        }

        public override void OnExit()
        {
            DraggingInput.CanDrag.Value = false;
            _dependency.recordGameManager.EndRecord();
            _disposables.Clear();
        }

        private void StartReplay(string replayJSON)
        {
            _sharedChallengerGameState.replayGameManager.Init(replayJSON);
            // Init rebuilds actionStream, so this subscribes to the new stream; the stream's
            // completion calls OnReplayCompleted.
            _sharedChallengerGameState.replayGameManager.actionStream.Subscribe(ExecuteCommand, OnReplayCompleted)
                .AddTo(_disposables);

            // Called after the subscription exists, so anything it pushes into CompleteObservable
            // reaches the zip.
            _dependency.replayExecutor.CallNextCommand();
        }

        private void ExecuteCommand(IReplayCommand command)
        {
            command.Execute(_dependency.replayExecutor);
        }
        
        private void CheckInternetConnection()
        {
            // Every failed request runs DoOnError, which pauses the opponent replay and shows the
            // reconnect panel. Every value that gets through unpauses the replay and hides the
            // panel, and Repeat keeps checking after each success. An error that reaches the
            // subscriber finishes the round toward the disconnect transition.
            ObservableWWW.RetryInterval(ObservableWWW.Get("http://clients3.google.com/generate_204")
                .ZipInterval(TimeSpan.FromSeconds(2)).Repeat().DoOnError(exception =>
                {
                    _dependency.replayExecutor.IsPause.Value = true;
                    _sharedChallengerGameState.reconnectPanel.gameObject.SetActive(true);
                }), TimeSpan.FromSeconds(2), 10).Subscribe(_ =>
            {
                _dependency.replayExecutor.IsPause.Value = false;
                _sharedChallengerGameState.reconnectPanel.gameObject.SetActive(false);
            }, exception =>
            {
                Finish(_disconnectGameString);
            }).AddTo(_disposables);
        }

        private void StartClock()
        {
            _isTimeOut = false;
            // The round length comes from remote config in seconds and is shown in full before the
            // first tick.
            var roundTimeSpan = TimeSpan.FromSeconds(RocketRemoteConfig.GetConfig("vs_play_time").DoubleValue);
            _sharedChallengerGameState.timeText.text = roundTimeSpan.ToString(mmSs);

            var count = 0;
            // Tick k, at k seconds, shows the round length minus k-1 seconds, clamped at 00:00. It
            // plays the tick sound while the shown time is between 3 and 0 seconds. For a
            // 60-second round the display reads 01:00 at 0 s and 1 s, 00:03 at 58 s and 00:00 at
            // 61 s.
            var clock = Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                var nextTime = roundTimeSpan.Add(TimeSpan.FromSeconds(-count));
                _sharedChallengerGameState.timeText.text = nextTime <= TimeSpan.Zero ? TimeSpan.Zero.ToString(mmSs) :
                    roundTimeSpan.Add(TimeSpan.FromSeconds(-count)).ToString(mmSs);

                if (nextTime < TimeSpan.FromSeconds(4) && nextTime >= TimeSpan.Zero)
                {
                    MusicManager.PlayEventOneShot(_sharedChallengerGameState.tickEvent);
                }

                count++;
            }).AddTo(_disposables); // Start Clock
            
            // Fires three seconds after the round length, so a 60-second round locks at 63 s;
            // disposing the clock stops further ticks before locking.
            Observable.Timer(roundTimeSpan.Add(TimeSpan.FromSeconds(3))).Subscribe(_ =>
            {
                clock.Dispose();
                LockPlayer();
            }).AddTo(_disposables); // Started 3s from round > Lock player
        }
        
        private void InitTableState()
        {
            _dependency.tableManager.InitTableCell(null);
            _dependency.tableManager.ShowTableCellSequence();
        }
        
        private void InitBlockPiece()
        {
            _dependency.blockPiecesManager.GenerateNewBlocks();
            if (!_dependency.blockPiecesManager.HaveActiveBlockPiece)
            {
                _dependency.blockPiecesManager.GenerateNewBlocks();
            }
        }
        
        private void PlayMusic()
        {
            // Starts the music event only when it is stopped, then unpauses it, so a playing or
            // paused instance isn't started again.
            _sharedChallengerGameState.musicInstance.getPlaybackState(out var playbackState);
            if (playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
            {
                _sharedChallengerGameState.musicInstance.start();
            }
            
            _sharedChallengerGameState.SetMuiscPauseState(false);
        }
        
        private void CheckAvailableMove()
        {
            var blockPieceList = _dependency.blockPiecesManager.blockPieceList;

            var availableCount = CheckForAvailableMove(blockPieceList);
            // With no placement left, the reaction runs on the next Update frame and is disposed
            // on exit.
            if (availableCount < 1)
            {
                Observable.TimerFrame(1, FrameCountType.Update).Subscribe(_ =>
                {
                    MusicManager.PlayEventOneShot(_sharedChallengerGameState.cantMoveEvent);

                    // If the replay is over and the opponent is stuck too, the round ends;
                    // otherwise the player waits for the opponent's score to pass theirs. Example:
                    // a player stuck at 500 with the opponent at 300 sees the wait panel, and the
                    // round ends when an opponent score above 500 comes through.
                    if (_isReplayComplete && _sharedChallengerGameState.replayGameManager.TotalAvailableMove < 1)
                    {
                        FinishToEndGame();
                    }
                    else
                    {
                        if (_dependency.opponentScoreManager.CurrentScore.Value <
                            _dependency.scoreManager.CurrentScore.Value)
                        {
                            _sharedChallengerGameState.outOfMoveWaitPanel.gameObject.SetActive(true);
                        }

                        _dependency.opponentScoreManager.CurrentScore.AsObservable()
                            .Where(score => score > _dependency.scoreManager.CurrentScore.Value)
                            .Subscribe(__ => { FinishToEndGame(); }).AddTo(_disposables);
                    }
                }).AddTo(_disposables);
            }
            else if (availableCount == 1)
            {
                // With exactly one placement left across the hand, ShowGuideMove is called for
                // every piece.
                ShowAvailableMove(blockPieceList);
            }
        }
        
        private int CheckForAvailableMove(List<BlockPiece> blockPieceList)
        {
            var availableCount = 0;
            for (var i = 0; i < blockPieceList.Count; i++)
            {
                var canFillPieceCount = _dependency.tableManager.CheckForAvailableMove(blockPieceList[i].CurrentPieceData);
                blockPieceList[i].DoGrayBlock(canFillPieceCount == 0);
                availableCount += canFillPieceCount;
            }

            return availableCount;
        }

        private void ShowAvailableMove(List<BlockPiece> blockPieceList)
        {
            for (var i = 0; i < blockPieceList.Count; i++)
            {
                _dependency.tableManager.ShowGuideMove(blockPieceList[i]);
            }
        }
        
        private void StopMusic()
        {
            _sharedChallengerGameState.musicInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        /// <summary>
        /// Unlike the opponent's handler, any clear plays the collect sound. The praise timer is in
        /// _disposables, so leaving the state within 0.25 s cancels it.
        /// </summary>
        private void OnClearRowAndColumnEvent(Tuple<int, Vector3> value)
        {
            var clearLineCount = value.Item1;
            var tableCell = value.Item2;

            if (clearLineCount < 1)
            {
                return;
            }
            
            _dependency.scoreManager.AddScore(_dependency.scoreDatabase.GetScoreForClearLine(clearLineCount));            
            MusicManager.PlayEventOneShot(_sharedChallengerGameState.collectEvent);
            _dependency.effectManager.PutPriaseEffect(clearLineCount, tableCell);

            if (clearLineCount > 2)
            {
                Observable.Timer(TimeSpan.FromSeconds(0.25)).Subscribe(_ =>
                {
                    MusicManager.PlayEventOneShot(_sharedChallengerGameState.praiseEvent);
                }).AddTo(_disposables);
            }
        }
        
        /// <summary>
        /// Scores the placed piece by its PieceCount, refills the hand once it is empty, then
        /// checks moves so the new hand is checked too.
        /// </summary>
        private void OnAddBlockPieceSuccessEvent(PieceData pieceData)
        {           
            MusicManager.PlayEventOneShot(_sharedChallengerGameState.dropEvent);            
            _dependency.scoreManager.AddScore(_dependency.scoreDatabase.GetScoreForPieces(pieceData.PieceCount));

            if (!_dependency.blockPiecesManager.HaveActiveBlockPiece)
            {
                _dependency.blockPiecesManager.GenerateNewBlocks();
            }
            
            CheckAvailableMove();
        }        

        private void OnActiveInputHandle(bool isActive)
        {
            DraggingInput.CanDrag.Value = isActive;
        }

        private void OnPauseHandle(Unit unit)
        {
            _sharedChallengerGameState.SetMuiscPauseState(true);
            DraggingInput.CanDrag.Value = false;
            VolumeBox.Setup().AddAction((() =>
            {
                _sharedChallengerGameState.SetMuiscPauseState(false);
                DraggingInput.CanDrag.Value = true;

            }));
        }

        /// <summary>
        /// Reached when the clock timer fires. It disables the table, then either waits for the
        /// replay to finish or ends the round.
        /// </summary>
        private void LockPlayer()
        {
            _isTimeOut = true;
            _dependency.tableManager.SetActiveTableCells(false);
            if (!_isReplayComplete)
            {
                _sharedChallengerGameState.waitPanel.gameObject.SetActive(true);
            }
            else
            {
                FinishToEndGame();
            }
        }

        /// <summary>
        /// If the clock has not run out and the player can still move, the round goes on until the
        /// clock or a stuck hand ends it.
        /// </summary>
        private void OnReplayCompleted()
        {
            _isReplayComplete = true;

            if (_isTimeOut || CheckForAvailableMove(_dependency.blockPiecesManager.blockPieceList) < 1)
            {
                FinishToEndGame();
            }
        }

        private void FinishToEndGame()
        {
            StopMusic();
            Finish(_endGameString);
            BaseBox.currentBaseBox?.CloseCurrentBox();
        }
        
        private void ShowAds()
        {
            AdmobAds.Instance.ShowBanner();
        }

        private void OnBackEventHandle()
        {
            // Escape asks the player to surrender. Yes loads the Home scene, counts a play and
            // shows ads; the close button is hidden, so the box needs an answer.
            ConfirmBox.Setup().AddMessageYesNo("Popup", "Do you want to surrender?", (() =>
            {
                LoadSceneManager.LoadLevelAsyn("Home");
                SyvoTra.DataManager.PlayGameCount++;
                AdmobAds.Instance.ShowEndGame();
                AdmobAds.Instance.RequestBanner(false);
            })).ShowCloseButton(false);
        }
    }
}
