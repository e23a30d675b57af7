using UnityEngine;

namespace PuzzleBlock
{
    public class ScoreDatabase : ScriptableObject
    {
        [SerializeField]
        private int scorePerBlock;

        /// <summary>
        /// Indexed by the number of lines cleared at once; counts past the end use the last entry.
        /// </summary>
        [SerializeField]
        private int[] clearLineScores;

        public int GetScoreForPieces(int blockCount)
        {
            return blockCount * scorePerBlock;
        }

        public int GetScoreForClearLine(int lineCount)
        {
            return clearLineScores[Mathf.Clamp(lineCount, 0, clearLineScores.Length - 1)];
        }
    }
}
