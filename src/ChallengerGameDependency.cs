/*
 * Two plain holders that ChallengerGameManager fills and hands to the Challenger states: the first
 * carries the game logic for both boards, the second the UI, music instance and sound event paths
 * those states share.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleBlock
{
    /// <summary>
    /// The parts of the Challenger scene: the player's board and the opponent's replayed board.
    /// </summary>
    public class ChallengerGameDependency
    {
        public TableManager tableManager;
        public BlockPiecesManager blockPiecesManager;
        public IScoreManager scoreManager;
        public TableManager opponentTableManager;
        public BlockPiecesManager opponentblockPiecesManager;
        public IScoreManager opponentScoreManager;
        public ScoreDatabase scoreDatabase;
        public IEffectManager effectManager;
        /// <summary>
        /// ChallengerGameManager builds this on the opponent's table and pieces, and
        /// recordGameManager on the player's.
        /// </summary>
        public ReplayExecutor replayExecutor;
        public RecordGameManager recordGameManager;
    }

    public class SharedChallengerGameState
    {
        public ReplayGameManager replayGameManager;
        public IObservable<long> escapeKeyObservable;
        public Button pauseButton;
        public GameObject reconnectPanel;
        public GameObject waitPanel;
        public GameObject outOfMoveWaitPanel;
        public Text timeText;
        public AvatarView playerAvatarView;
        public AvatarView opponentAvatarView;
        public ChallengerEndPanel endGamePanel;
        public FMOD.Studio.EventInstance musicInstance;
        public string tickEvent;
        public string cantMoveEvent;
        public string collectEvent;
        public string praiseEvent;
        public string dropEvent;

        /// <summary>
        /// Pauses or resumes the music without stopping it, so play carries on where it left off.
        /// </summary>
        public void SetMuiscPauseState(bool isPause)
        {
            musicInstance.setPaused(isPause);
        }
    }
}
