using UnityEngine;

namespace PuzzleBlock
{
    public class AllPiecesDatabase : ScriptableObject
    {
        public const string ResourcePath = "Databases/AllPiecesDatabase";

        public PieceData[] pieceDatas;

        /// <summary>
        /// Returns null when no piece has that id.
        /// </summary>
        public PieceData GetPieceDataById(int id)
        {
            for (var i = 0; i < pieceDatas.Length; i++)
            {
                if ((int) pieceDatas[i].pieceId == id)
                {
                    return pieceDatas[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The other databases name pieces by id; this resolves the ids to the shared assets.
        /// </summary>
        public static PieceData[] LoadPieces(PieceEnum[] pieceIds)
        {
            var database = Resources.Load<AllPiecesDatabase>(ResourcePath);
            var pieces = new PieceData[pieceIds.Length];
            for (var i = 0; i < pieceIds.Length; i++)
            {
                pieces[i] = database.GetPieceDataById((int) pieceIds[i]);
            }
            return pieces;
        }
    }
}
