using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

namespace PuzzleBlock
{
    /// <summary>
    /// A tray slot holding one piece. It is drawn small in the tray and at board scale while it is
    /// dragged or replayed; the board cell under its anchor block gets the enter, exit and drop
    /// events.
    /// </summary>
    public class BlockPiece : BaseDragAndDropItem
    {
        private const float CellSize = 0.83f;

        [Required]
        [SerializeField]
        private SpriteRenderer blockPrefab;

        [SerializeField]
        private float boardScale = 1f;

        /// <summary>
        /// Set in the scene too, so a slot that is empty from the start still has data.
        /// </summary>
        [Required]
        [SerializeField]
        private PieceData currentPieceData;

        private SpriteRenderer[,] _blocks;
        private Vector3 _trayPosition;
        private Vector3 _trayScale;
        private TableCell _currentCell;

        public bool IsActive { get; set; }
        public PieceData CurrentPieceData
        {
            get { return currentPieceData; }
            set { currentPieceData = value; }
        }
        public CellData.CellColorEnum CurrentColorEnum => CurrentPieceData.BlockColor;
        public Sprite CurrentSprite => CurrentPieceData.BlockSprite;
        public int AnchorX => CurrentPieceData.AnchorX;
        public int AnchorY => CurrentPieceData.AnchorY;

        private void Awake()
        {
            _trayPosition = transform.position;
            _trayScale = transform.localScale;
        }

        /// <summary>
        /// Replaces the drawn blocks with one block for each filled cell of the current piece.
        /// </summary>
        public void DrawBlock()
        {
            if (_blocks != null)
            {
                foreach (var block in _blocks)
                {
                    if (block != null) Destroy(block.gameObject);
                }
            }
            _blocks = null;
            if (!IsActive) return;

            var blockInfos = CurrentPieceData.blockInfos;
            _blocks = new SpriteRenderer[blockInfos.GetLength(0), blockInfos.GetLength(1)];
            for (var i = 0; i < blockInfos.GetLength(0); i++)
            {
                for (var j = 0; j < blockInfos.GetLength(1); j++)
                {
                    if (blockInfos[i, j] == 0) continue;
                    var block = Instantiate(blockPrefab, transform);
                    block.transform.localPosition = GetBlockLocalPosition(i, j);
                    block.sprite = CurrentSprite;
                    _blocks[i, j] = block;
                }
            }
        }

        public SpriteRenderer GetPiece(int i, int j)
        {
            return _blocks[i, j];
        }

        /// <summary>
        /// Forgets the blocks after the board has taken them over.
        /// </summary>
        public void ClearListReference()
        {
            _blocks = null;
        }

        public void DoGrayBlock(bool isGray)
        {
            if (_blocks == null) return;
            foreach (var block in _blocks)
            {
                if (block != null) block.color = isGray ? Color.gray : Color.white;
            }
        }

        /// <summary>
        /// Where the given block sits relative to the piece's position, at board scale.
        /// </summary>
        public Vector3 GetPieceOffsetPosition(int anchorX, int anchorY)
        {
            return GetBlockLocalPosition(anchorX, anchorY) * boardScale;
        }

        public void ManualSetPosition()
        {
            transform.localScale = Vector3.one * boardScale;
        }

        public void ManualResetPosition()
        {
            transform.position = _trayPosition;
            transform.localScale = _trayScale;
        }

        public void PlayBeginDragEffect()
        {
            SetBlockSortingOrder(1);
        }

        public void PlayEndDragEffect()
        {
            SetBlockSortingOrder(0);
        }

        public override void OnBeginDrag()
        {
            base.OnBeginDrag();
            ManualSetPosition();
            PlayBeginDragEffect();
        }

        public override void OnDrag(Vector3 position)
        {
            if (draggedItem != this) return;
            transform.position = new Vector3(position.x, position.y, transform.position.z);

            var anchorPosition = transform.position + GetPieceOffsetPosition(AnchorX, AnchorY);
            var cell = Physics2D.RaycastAll(anchorPosition, Vector2.zero)
                .Select(hit => hit.collider.GetComponent<TableCell>())
                .FirstOrDefault(tableCell => tableCell != null);
            if (cell == _currentCell) return;
            if (_currentCell != null) _currentCell.ExitBlock();
            _currentCell = cell;
            if (_currentCell != null) _currentCell.EnterBlock();
        }

        /// <summary>
        /// Drops the piece on the cell under its anchor; a piece that was not placed goes back to
        /// its slot.
        /// </summary>
        public override void OnEndDrag()
        {
            if (draggedItem != this) return;
            base.OnEndDrag();
            var cell = _currentCell;
            _currentCell = null;
            PlayEndDragEffect();
            if (cell != null) cell.DropBlock(this);
            ManualResetPosition();
        }

        private Vector3 GetBlockLocalPosition(int i, int j)
        {
            var blockInfos = CurrentPieceData.blockInfos;
            return new Vector3(i - (blockInfos.GetLength(0) - 1) / 2f, (blockInfos.GetLength(1) - 1) / 2f - j) * CellSize;
        }

        private void SetBlockSortingOrder(int sortingOrder)
        {
            if (_blocks == null) return;
            foreach (var block in _blocks)
            {
                if (block != null) block.sortingOrder = sortingOrder;
            }
        }
    }
}
