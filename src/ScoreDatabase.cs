using UnityEngine;

namespace PuzzleBlock
{
    public class ScoreDatabase : ScriptableObject
    {
        [SerializeField]
        private int scorePerBlock;

        /// <summary>
        /// Indexed by the number of lines cleared at once.
        /// </summary>
        [SerializeField]
        private int[] clearLineScores;

        public int GetScoreForPieces(int blockCount)
        {
            return blockCount * scorePerBlock;
        }

        public int GetScoreForClearLine(int lineCount)
        {
            return clearLineScores[lineCount];
        }
    }
}
