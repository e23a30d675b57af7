/*
 * Builds a Challenger round from inspector references and runs it as a three-state machine.
 * InitFSM gives each side its own ScoreManager, wires avatars and pieces to it, and packs
 * everything into a dependency object and a shared state object that the Start and End actions
 * both read. The Start state leaves by the END or DISCONNECT event; End and Disconnect have no
 * transitions, so the machine stays there until the scene goes. DestroyFSM undoes what InitFSM
 * started: it stops the machine, clears the replay and frees the music instance.
 */
using Common.FSM;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleBlock
{
    /// <summary>
    /// Starts the Challenger scene: the player's board beside the opponent's replay, until the
    /// round ends or the connection is lost.
    /// </summary>
    public class ChallengerGameManager : BaseGameManager
    {
        /// <summary>
        /// These names are used for AddState, AddTransition and the event names given to
        /// StartGameChallengerAction; an event sent under any other name is ignored by SendEvent.
        /// </summary>
        private const string START = "Start";
        private const string END = "End";
        private const string DISCONNECT = "Disconnect";

        [Required] [SerializeField] [BoxGroup("Game")] private ChallengerGameScene challengerGameScene;
        [Required] [SerializeField] [BoxGroup("Game")] private TableManager tableManager;
        [Required] [SerializeField] [BoxGroup("Game")] private BlockPiecesManager blockPiecesManager;
        [Required] [SerializeField] [BoxGroup("Game")] private TableManager opponentTableManager;
        [Required] [SerializeField] [BoxGroup("Game")] private BlockPiecesManager opponentBlockPiecesManager;
        [Required] [SerializeField] [BoxGroup("Game")] private EffectManager effectManager;
        [Required] [SerializeField] [BoxGroup("Game")] private ScoreDatabase scoreDatabase;

        [Required] [SerializeField] [BoxGroup("UI")] private AvatarView playerAvatarView;
        [Required] [SerializeField] [BoxGroup("UI")] private AvatarView opponentAvatarView;
        [Required] [SerializeField] [BoxGroup("UI")] private Button pauseButton;
        [Required] [SerializeField] [BoxGroup("UI")] private GameObject reconnectPanel;
        [Required] [SerializeField] [BoxGroup("UI")] private GameObject waitPanel;
        [Required] [SerializeField] [BoxGroup("UI")] private GameObject outOfMoveWaitPanel;
        [Required] [SerializeField] [BoxGroup("UI")] private Text timeText;
        [Required] [SerializeField] [BoxGroup("UI")] private ChallengerEndPanel endGamePanel;

        [FMODUnity.EventRef] [SerializeField] [BoxGroup("Sound")] private string musicEvent;
        [FMODUnity.EventRef] [SerializeField] [BoxGroup("Sound")] private string tickEvent;
        [FMODUnity.EventRef] [SerializeField] [BoxGroup("Sound")] private string cantMoveEvent;
        [FMODUnity.EventRef] [SerializeField] [BoxGroup("Sound")] private string collectEvent;
        [FMODUnity.EventRef] [SerializeField] [BoxGroup("Sound")] private string praiseEvent;
        [FMODUnity.EventRef] [SerializeField] [BoxGroup("Sound")] private string dropEvent;

        private FiniteStateMachine _fsm;
        private SharedChallengerGameState _sharedChallengerGameState;

        protected override void InitFSM()
        {
            // Two separate score managers keep the sides apart: the player's feeds the local
            // avatar and pieces, the opponent's the replayed side.
            var scoreManager = new ScoreManager();
            var opponentScoreManager = new ScoreManager();
            playerAvatarView.Init(scoreManager, Context.currentPlayerProfile.AvatarUrl);
            opponentAvatarView.Init(opponentScoreManager, Context.opponentPlayerProfile.AvatarUrl);
            blockPiecesManager.Init(scoreManager);
            opponentBlockPiecesManager.Init(opponentScoreManager);
            // Only the player's pieces get new sprites here; the opponent's manager is only given
            // its score manager.
            blockPiecesManager.GenerateNewSpriteForBlock();
            effectManager.PreLoadPool();

            var dependency = new ChallengerGameDependency
            {
                tableManager = tableManager,
                blockPiecesManager = blockPiecesManager,
                scoreManager = scoreManager,
                opponentTableManager = opponentTableManager,
                opponentblockPiecesManager = opponentBlockPiecesManager,
                opponentScoreManager = opponentScoreManager,
                scoreDatabase = scoreDatabase,
                effectManager = effectManager,
                replayExecutor = new ReplayExecutor(opponentTableManager, opponentBlockPiecesManager),
                recordGameManager = new RecordGameManager(tableManager, blockPiecesManager)
            };
            _sharedChallengerGameState = new SharedChallengerGameState
            {
                replayGameManager = new ReplayGameManager(dependency, collectEvent, praiseEvent),
                escapeKeyObservable = challengerGameScene.EscapeKeyObservable,
                pauseButton = pauseButton,
                reconnectPanel = reconnectPanel,
                waitPanel = waitPanel,
                outOfMoveWaitPanel = outOfMoveWaitPanel,
                timeText = timeText,
                playerAvatarView = playerAvatarView,
                opponentAvatarView = opponentAvatarView,
                endGamePanel = endGamePanel,
                musicInstance = FMODUnity.RuntimeManager.CreateInstance(musicEvent),
                tickEvent = tickEvent,
                cantMoveEvent = cantMoveEvent,
                collectEvent = collectEvent,
                praiseEvent = praiseEvent,
                dropEvent = dropEvent
            };

            _fsm = new FiniteStateMachine();
            var startState = _fsm.AddState(START);
            var endState = _fsm.AddState(END);
            var disconnectState = _fsm.AddState(DISCONNECT);
            // The action objects are not kept here; each gets its owning state in the constructor.
            new StartGameChallengerAction(startState, dependency, _sharedChallengerGameState, END, DISCONNECT);
            new EndGameChallengerAction(endState, dependency, _sharedChallengerGameState);
            new DisconnectGameChallengerAction(disconnectState);
            // AddTransition returns the state, so both exits chain on startState.
            startState.AddTransition(END, endState).AddTransition(DISCONNECT, disconnectState);
            _fsm.Start(START);
        }

        protected override void DestroyFSM()
        {
            // The machine stops first so the current state exits while the replay manager and
            // music are still live; the null checks cover a teardown before InitFSM ran.
            _fsm?.Stop();
            _sharedChallengerGameState?.replayGameManager.Clear();
            _sharedChallengerGameState?.musicInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            // Release after the immediate stop frees the FMOD instance made in InitFSM.
            _sharedChallengerGameState?.musicInstance.release();
        }
    }
}
