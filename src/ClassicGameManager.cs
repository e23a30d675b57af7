/*
 * Builds the classic single-board game and runs it as a six-state machine. The score manager
 * starts from the saved score and best score, and the shared state starts from the saved board,
 * pieces and continue count, so a game left earlier resumes. The machine opens on Tutorial until
 * the tutorial is marked done, then on Load; both lead to Play, and End and Retry both lead back
 * to Load, so rounds loop inside one scene. DestroyFSM stops the machine and frees the music.
 */
using Common.FSM;
using Sirenix.OdinInspector;
using SyvoTra;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleBlock
{
    /// <summary>
    /// Starts the Main scene: restores the saved game and runs the classic game states.
    /// </summary>
    public class ClassicGameManager : BaseGameManager
    {
        /// <summary>
        /// FINISH is only an event name, never a state: each state that sends it has its own
        /// target.
        /// </summary>
        private const string TUTORIAL = "Tutorial";
        private const string LOAD = "Load";
        private const string PLAY = "Play";
        private const string CONTINUE = "Continue";
        private const string END = "End";
        private const string RETRY = "Retry";
        private const string FINISH = "Finish";

        [Required] [SerializeField] [BoxGroup("Game")] private ClassicGameScene classicGameScene;
        [Required] [SerializeField] [BoxGroup("Game")] private TableManager tableManager;
        [Required] [SerializeField] [BoxGroup("Game")] private BlockPiecesManager blockPiecesManager;
        [Required] [SerializeField] [BoxGroup("Game")] private EffectManager effectManager;
        [Required] [SerializeField] [BoxGroup("Game")] private ScoreDatabase scoreDatabase;

        [Required] [SerializeField] [BoxGroup("UI")] private Text scoreText;
        [Required] [SerializeField] [BoxGroup("UI")] private Text bestScoreText;
        [Required] [SerializeField] [BoxGroup("UI")] private Button pauseButton;
        [Required] [SerializeField] [BoxGroup("UI")] private ContinuePanel continuePanel;
        [Required] [SerializeField] [BoxGroup("UI")] private EndGamePanel endGamePanel;

        [FMODUnity.EventRef] [SerializeField] [BoxGroup("Sound")] private string musicEvent;
        [FMODUnity.EventRef] [SerializeField] [BoxGroup("Sound")] private string cantMoveEvent;
        [FMODUnity.EventRef] [SerializeField] [BoxGroup("Sound")] private string retryEvent;
        [FMODUnity.EventRef] [SerializeField] [BoxGroup("Sound")] private string collectEvent;
        [FMODUnity.EventRef] [SerializeField] [BoxGroup("Sound")] private string praiseEvent;
        [FMODUnity.EventRef] [SerializeField] [BoxGroup("Sound")] private string dropEvent;

        private FiniteStateMachine _fsm;
        private SharedClassicGameState _sharedClassicGameState;

        protected override void InitFSM()
        {
            var scoreManager = new ScoreManager(DataManager.CurrentSavedScoreClassicGame, DataManager.BestScoreClassicGame);
            // The score texts follow the reactive values from now on, and AddTo ends the bindings
            // when this component is destroyed.
            scoreManager.CurrentScore.SubscribeToText(scoreText).AddTo(this);
            scoreManager.BestScore.SubscribeToText(bestScoreText).AddTo(this);

            var dependency = new ClassicGameDependency
            {
                tableManager = tableManager,
                blockPiecesManager = blockPiecesManager,
                scoreManager = scoreManager,
                scoreDatabase = scoreDatabase,
                effectManager = effectManager
            };
            _sharedClassicGameState = new SharedClassicGameState
            {
                tableState = DataManager.CurrentSavedTableStateClassicGame,
                blockPieceIndexes = DataManager.CurrentSavedBlockPieceClassicGame,
                continueTime = DataManager.CurrentSavedContinueClassicGame,
                escapeKeyObservable = classicGameScene.EscapeKeyObservable,
                pauseButton = pauseButton,
                continuePanel = continuePanel,
                endGamePanel = endGamePanel,
                musicInstance = FMODUnity.RuntimeManager.CreateInstance(musicEvent),
                cantMoveEvent = cantMoveEvent,
                retryEvent = retryEvent,
                collectEvent = collectEvent,
                praiseEvent = praiseEvent,
                dropEvent = dropEvent
            };

            // Done before _fsm.Start, which enters the first state and runs its actions at once.
            blockPiecesManager.Init(scoreManager);
            blockPiecesManager.GenerateNewSpriteForBlock();
            effectManager.PreLoadPool();

            _fsm = new FiniteStateMachine();
            var tutorialState = _fsm.AddState(TUTORIAL);
            var loadState = _fsm.AddState(LOAD);
            var playState = _fsm.AddState(PLAY);
            var continueState = _fsm.AddState(CONTINUE);
            var endState = _fsm.AddState(END);
            var retryState = _fsm.AddState(RETRY);

            new TutorialGameClassicAction(tutorialState, FINISH, dependency, _sharedClassicGameState);
            new LoadGameClassicAction(loadState, FINISH, dependency, _sharedClassicGameState);
            // Play is the only state with three exits; its action is given END, RETRY and CONTINUE
            // to send.
            new StartGameClassicAction(playState, END, RETRY, CONTINUE, dependency, _sharedClassicGameState);
            // From Continue the game either goes back to Play or ends.
            new ContinueGameClassicAction(continueState, PLAY, END, dependency, _sharedClassicGameState);
            new EndGameClassicAction(endState, FINISH, dependency, _sharedClassicGameState);
            new RetryGameClassicAction(retryState, FINISH, dependency, _sharedClassicGameState);

            tutorialState.AddTransition(FINISH, playState);
            loadState.AddTransition(FINISH, playState);
            playState.AddTransition(END, endState).AddTransition(RETRY, retryState).AddTransition(CONTINUE, continueState);
            continueState.AddTransition(PLAY, playState).AddTransition(END, endState);
            // Ending or retrying returns to Load, not straight to Play, so every new round passes
            // through Load's action first.
            endState.AddTransition(FINISH, loadState);
            retryState.AddTransition(FINISH, loadState);

            // The stored flag reads 0 when absent, so IsCompleteTutorial is false until it is set
            // and a first run starts in Tutorial.
            _fsm.Start(DataManager.IsCompleteTutorial ? LOAD : TUTORIAL);
        }

        protected override void DestroyFSM()
        {
            // Stopping the machine first runs the current state's exit steps before the music
            // instance is stopped and released.
            _fsm?.Stop();
            _sharedClassicGameState?.musicInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _sharedClassicGameState?.musicInstance.release();
        }
    }
}
