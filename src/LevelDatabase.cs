using System;
using UnityEngine;

namespace PuzzleBlock
{
    [Serializable]
    public class LevelData
    {
        public int score;
        public PieceEnum[] pieceIds;

        [NonSerialized]
        public PieceData[] pieceDatas;
    }

    /// <summary>
    /// Piece sets by score: a level's set is used once the score reaches its threshold.
    /// </summary>
    public class LevelDatabase : ScriptableObject
    {
        [SerializeField]
        private LevelData[] levels;

        private void OnEnable()
        {
            foreach (var level in levels)
            {
                level.pieceDatas = AllPiecesDatabase.LoadPieces(level.pieceIds);
            }
        }

        /// <summary>
        /// The set of the highest level whose threshold the score has reached; null when none has.
        /// </summary>
        public PieceData[] GetCurrentLevelDataBase(int score)
        {
            LevelData current = null;
            foreach (var level in levels)
            {
                if (score >= level.score && (current == null || level.score > current.score))
                {
                    current = level;
                }
            }

            return current?.pieceDatas;
        }
    }
}
