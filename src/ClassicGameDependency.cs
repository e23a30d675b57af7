using System;
using UnityEngine.UI;

namespace PuzzleBlock
{
    /// <summary>
    /// The parts of the Main scene that the classic game states work with.
    /// </summary>
    public class ClassicGameDependency
    {
        public TableManager tableManager;
        public BlockPiecesManager blockPiecesManager;
        public IScoreManager scoreManager;
        public ScoreDatabase scoreDatabase;
        public IEffectManager effectManager;
    }

    /// <summary>
    /// State handed from one classic game state to the next; the table, pieces and continue count
    /// are what a saved game restores.
    /// </summary>
    public class SharedClassicGameState
    {
        public TableState tableState;
        public int[] blockPieceIndexes;
        public int continueTime;
        public IObservable<long> escapeKeyObservable;
        public Button pauseButton;
        public ContinuePanel continuePanel;
        public EndGamePanel endGamePanel;
        public FMOD.Studio.EventInstance musicInstance;
        public string cantMoveEvent;
        public string retryEvent;
        public string collectEvent;
        public string praiseEvent;
        public string dropEvent;

        public void SetMuiscPauseState(bool isPause)
        {
            musicInstance.setPaused(isPause);
        }
    }
}
