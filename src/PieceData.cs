using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PuzzleBlock
{
    /// <summary>
    /// Ids are what replays and saved games record, so their values must not change.
    /// </summary>
    public enum PieceEnum
    {
        Single,
        Line2H,
        Line3H,
        Line4H,
        Line5H,
        Line2V,
        Line3V,
        Line4V,
        Line5V,
        Square2,
        Square3,
        SmallL0,
        SmallL90,
        SmallL180,
        SmallL270,
        LargeL0,
        LargeL90,
        LargeL180,
        LargeL270
    }

    /// <summary>
    /// One piece shape. The shape is given as rows from the top, '#' for a block; blockInfos is
    /// indexed [x, y] with y = 0 on the top row.
    /// </summary>
    public class PieceData : ScriptableObject
    {
        public PieceEnum pieceId;

        [SerializeField]
        private string[] shape;

        private int[,] _blockInfos;
        private int _anchorX = -1;
        private int _anchorY = -1;

        public CellData.CellColorEnum BlockColor { get; private set; }
        public Sprite BlockSprite { get; private set; }

        public int[,] blockInfos
        {
            get
            {
                if (_blockInfos != null) return _blockInfos;
                _blockInfos = new int[shape[0].Length, shape.Length];
                for (var y = 0; y < shape.Length; y++)
                {
                    for (var x = 0; x < shape[y].Length; x++)
                    {
                        _blockInfos[x, y] = shape[y][x] == '#' ? 1 : 0;
                    }
                }
                return _blockInfos;
            }
        }

        /// <summary>
        /// The filled block nearest the middle of the shape; it is the block that lands on the
        /// target cell.
        /// </summary>
        public int AnchorX
        {
            get
            {
                FindAnchor();
                return _anchorX;
            }
        }

        public int AnchorY
        {
            get
            {
                FindAnchor();
                return _anchorY;
            }
        }

        public int PieceCount
        {
            get
            {
                var count = 0;
                foreach (var info in blockInfos)
                {
                    count += info;
                }
                return count;
            }
        }

        public void InitBlockSprite()
        {
            var colorCount = Enum.GetValues(typeof(CellData.CellColorEnum)).Length;
            BlockColor = (CellData.CellColorEnum) Random.Range(0, colorCount);
            BlockSprite = Resources.Load<Sprite>("Blocks/" + BlockColor);
        }

        private void FindAnchor()
        {
            if (_anchorX >= 0) return;
            var width = blockInfos.GetLength(0);
            var height = blockInfos.GetLength(1);
            var bestRange = float.MaxValue;
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var range = Mathf.Abs(x - (width - 1) / 2f) + Mathf.Abs(y - (height - 1) / 2f);
                    if (blockInfos[x, y] == 0 || range >= bestRange) continue;
                    bestRange = range;
                    _anchorX = x;
                    _anchorY = y;
                }
            }
        }
    }
}
