using UnityEngine;

namespace PuzzleBlock
{
    /// <summary>
    /// The small pieces handed out as help after a continue.
    /// </summary>
    public class LevelPieceDatabase : ScriptableObject
    {
        [SerializeField]
        private PieceEnum[] pieceIds;

        [System.NonSerialized]
        public PieceData[] pieceDatas;

        private void OnEnable()
        {
            pieceDatas = AllPiecesDatabase.LoadPieces(pieceIds);
        }
    }
}
