/*
 * Runs the classic game while its FSM state is active. OnEnter subscribes to table events, app
 * pause and quit, the escape key and the pause button. It then enables dragging, schedules ads,
 * starts music and checks for moves. Each placement adds score, refills pieces when none remain,
 * and rechecks moves. No move left finishes the state with either the continue or the end-game
 * transition string. OnExit disables dragging, saves the board, pieces, score and continue count
 * to DataManager, and disposes the subscriptions, so the action can be entered again.
 */
using SyvoTra;
using System;
using Common.FSM;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PuzzleBlock
{
    public class StartGameClassicAction : BaseGameAction
    {
        private readonly ClassicGameDependency _dependency;
        private readonly SharedClassicGameState _sharedClassicGameState;
        private readonly CompositeDisposable _disposables;
        private readonly string _endGameString;
        private readonly string _retryString;
        private readonly string _continueString;

        /// <summary>
        /// A single instance that the table manager refills on each save before it is assigned to
        /// DataManager.
        /// </summary>
        private readonly TableState _cacheTableState = new TableState();

        public StartGameClassicAction(FSMState owner, string endGameString, string retryString, string continueString, ClassicGameDependency dependency, SharedClassicGameState sharedClassicGameState)
            : base(owner)
        {
            _endGameString = endGameString;
            _retryString = retryString;
            _continueString = continueString;
            _dependency = dependency;
            _sharedClassicGameState = sharedClassicGameState;
            _disposables = new CompositeDisposable();
        }

        public override void OnEnter()
        {
            _dependency.scoreManager.BestScore.Value = DataManager.BestScoreClassicGame;

            _dependency.tableManager.AddBlockPieceObservable
                .Subscribe(OnAddBlockPieceSuccessEvent)
                .AddTo(_disposables);

            _dependency.tableManager.ClearLineObservable
                .Subscribe(OnClearRowAndColumnEvent)
                .AddTo(_disposables);

            _dependency.tableManager.ActiveInputObservable
                .Subscribe(OnActiveInputHandle)
                .AddTo(_disposables);

            Observable.EveryApplicationPause()
                .Subscribe(OnAppPauseHandle)
                .AddTo(_disposables);

            Observable.OnceApplicationQuit()
                .Subscribe(OnAppQuitHandle)
                .AddTo(_disposables);

            _sharedClassicGameState.escapeKeyObservable
                .Subscribe(OnBackEventHandle)
                .AddTo(_disposables);

            _sharedClassicGameState.pauseButton.OnClickAsObservable()
                .Subscribe(OnPauseHandle)
                .AddTo(_disposables);

            // Turns dragging on directly at start; later table events can switch it through
            // OnActiveInputHandle.
            OnActiveInputHandle(true);
            
            ShowAds();
            PlayMusic();
            CheckAvailableMove();
        }

        public override void OnExit()
        {
            // Setting CanDrag false makes DraggingInput end any drag in progress before the state
            // is saved.
            OnActiveInputHandle(false);
            SaveGameState();
            // Clear, unlike Dispose, leaves the composite usable for the next OnEnter. It also
            // cancels the banner timer if it has not fired.
            _disposables.Clear();
        }

        private void OnClearRowAndColumnEvent(Tuple<int, Vector3> value)
        {
            var clearCount = value.Item1;
            var position = value.Item2;
            // Events reporting zero cleared lines add no score and no effects.
            if (clearCount < 1) return;

            _dependency.scoreManager.AddScore(_dependency.scoreDatabase.GetScoreForClearLine(clearCount));

            MusicManager.PlayEventOneShot(_sharedClassicGameState.collectEvent);
            _dependency.effectManager.PutPriaseEffect(clearCount, position);

            // Clearing three or more lines plays the praise sound 0.25 s after the collect sound.
            // This timer is not tied to _disposables.
            if (clearCount > 2)
            {
                Observable.Timer(TimeSpan.FromSeconds(0.25)).Subscribe(_ =>
                {
                    MusicManager.PlayEventOneShot(_sharedClassicGameState.praiseEvent);
                });
            }
        }

        private void OnAddBlockPieceSuccessEvent(PieceData pieceData)
        {
            MusicManager.PlayEventOneShot(_sharedClassicGameState.dropEvent);
            _dependency.scoreManager.AddScore(_dependency.scoreDatabase.GetScoreForPieces(pieceData.PieceCount));


            // New pieces are generated only once every current piece has been placed.
            if (!_dependency.blockPiecesManager.HaveActiveBlockPiece)
            {
                _dependency.blockPiecesManager.GenerateNewBlocks();
            }

            CheckAvailableMove();
        }

        private void CheckAvailableMove()
        {
            var blockPieceList = _dependency.blockPiecesManager.blockPieceList;
            var moveCaseCount = CheckForAvailableMove(blockPieceList);
            // Zero placements ends the game one frame later. With continueTime below 1 the state
            // finishes with the continue string; otherwise music stops and it finishes with the
            // end-game string. Exactly one placement left shows the guide instead.
            if (moveCaseCount < 1)
            {
                // Deferring one frame runs Finish outside the event callback that triggered the
                // check.
                Observable.TimerFrame(1).Subscribe(_ =>
                {
                    if (_sharedClassicGameState.continueTime < 1)
                    {
                        Finish(_continueString);
                    }
                    else
                    {
                        StopMusic();
                        Finish(_endGameString);
                    }
                });
            }
            else if (moveCaseCount == 1)
            {
                ShowAvailableMove(blockPieceList);
            }   
        }

        private int CheckForAvailableMove(System.Collections.Generic.List<BlockPiece> blockPieceList)
        {
            var count = 0;
            for (int i = 0; i < blockPieceList.Count; i++)
            {
                // Sums each piece's placement count and grays pieces that have none. Counts 0, 3
                // and 0 give 3, with the first and third grayed and the middle one ungrayed.
                var moveCase = _dependency.tableManager.CheckForAvailableMove(blockPieceList[i].CurrentPieceData);
                blockPieceList[i].DoGrayBlock(moveCase == 0);
                count += moveCase;
            }

            return count;
        }
        private void ShowAvailableMove(System.Collections.Generic.List<BlockPiece> blockPieceList)
        {
            for (int i = 0; i < blockPieceList.Count; i++)
            {
                // Called only when the total across all pieces is 1, so at most one piece has a
                // placement to guide.
                _dependency.tableManager.ShowGuideMove(blockPieceList[i]);
            }
        }

        private void SaveGameState()
        {
            _dependency.tableManager.GetCurrentTableState(_cacheTableState);
            DataManager.CurrentSavedTableStateClassicGame = _cacheTableState;
            DataManager.CurrentSavedBlockPieceClassicGame = _dependency.blockPiecesManager.GetBlockPieceCachedIndexes();
            DataManager.CurrentSavedScoreClassicGame = _dependency.scoreManager.CurrentScore.Value;
            DataManager.CurrentSavedContinueClassicGame = _sharedClassicGameState.continueTime;
        }

        private void PlayMusic()
        {
            FMOD.Studio.PLAYBACK_STATE state;
            _sharedClassicGameState.musicInstance.getPlaybackState(out state);
            // Music is started if it never ran or a previous stop (for example at game end) left it
            // fading out or stopped; otherwise the running instance is just unpaused.
            if (state == FMOD.Studio.PLAYBACK_STATE.STOPPED || state == FMOD.Studio.PLAYBACK_STATE.STOPPING)
            {
                _sharedClassicGameState.musicInstance.start();
            }

            // Runs whether or not the instance was restarted, clearing any pause left from the
            // pause box or the tutorial.
            _sharedClassicGameState.SetMuiscPauseState(false);
        }


        private void StopMusic()
        {
            _sharedClassicGameState.musicInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        private void OnAppQuitHandle(Unit unit)
        {
            Debug.Log("AppQuitHandle");
            SaveGameState();
        }

        private void OnAppPauseHandle(bool isPause)
        {
            Debug.LogFormat("AppPauseHandle : {0}", isPause);
            // Only the move into background is handled. Saving happens there, and the pause box is
            // opened so the game waits for the player on return.
            if (!isPause) return;
            SaveGameState();

            OnPauseHandle(Unit.Default);
        }
        private void OnBackEventHandle(long l)
        {
            SaveGameState();
            // Saves before loading the Home scene so the game can be resumed later.
            LoadSceneManager.LoadLevelAsyn("Home");
        }
        private void OnRestartHandle()
        {
            Finish(_retryString);
        }
        private void OnPauseHandle(Unit unit)
        {
            _sharedClassicGameState.SetMuiscPauseState(true);
            DraggingInput.CanDrag.Value = false;
            // Music and dragging stay off while the box is open. The first action finishes with
            // the retry string; the second turns music and dragging back on.
            PauseBox.Setup()
                .AddAction(OnRestartHandle, () =>
                 {
                     _sharedClassicGameState.SetMuiscPauseState(false);
                     DraggingInput.CanDrag.Value = true;
                 });
        }
        private void OnActiveInputHandle(bool isActive)
        {
            DraggingInput.CanDrag.Value = isActive;
        }
        
        private void ShowAds()
        {
            // A reward ad is requested at once; the banner shows after 20 s unless OnExit disposes
            // the timer first.
            RocketRewardAds.Instance.Request();
            
            Observable.Timer(TimeSpan.FromSeconds(20))
                .Subscribe(_ =>
                {
                    AdmobAds.Instance.ShowBanner();
                })
                .AddTo(_disposables);
        }
    }
}
