/*
 * Holds one board cell's data and drives its view. CellData stores the cell's state (Empty,
 * Filled, or Prefill while a dragged piece hovers over it) and its colour. TableCellEvent bundles
 * the callbacks that all cells share. TableCell passes enter, exit and drop from the drag code to
 * those callbacks, with itself as the argument. It also runs the cell's tweens: placing, breaking,
 * greying at game end, and the clear and show sequences.
 */
using System;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleBlock
{
    [Serializable]
    public class CellData
    {
        /// <summary>
        /// Prefill marks cells previewed under a dragged piece; the line-clear scans treat it as
        /// occupied because they only look for Empty.
        /// </summary>
        public enum CellStateEnum
        {
            Empty,
            Filled,
            Prefill
        }

        /// <summary>
        /// InitPiece loads a sprite named after the colour value from Resources/Blocks, so renaming
        /// a value needs a sprite with the matching name.
        /// </summary>
        public enum CellColorEnum
        {
            Aqua,
            Lime,
            Green,
            Red,
            Yellow,
            Purple,
            Pink,
            Orange
        }
        
        public CellStateEnum cellState;

        public CellColorEnum cellColor;

        public void ChangeState(CellStateEnum state)
        {
            this.cellState = state;
        }

        public void ChangeColor(CellColorEnum color)
        {
            this.cellColor = color;
        }
    }
    
    /// <summary>
    /// TableManager builds one instance and hands it to every cell. The fields are plain delegates,
    /// so calling one that was never set throws.
    /// </summary>
    public class TableCellEvent
    {
        public Action<TableCell, BlockPiece> OnBlockAddToCellEvent;
        public Action<TableCell> OnBlockEnterCellEvent;
        public Action<TableCell> OnBlockExitCellEvent;
    }

    /// <summary>
    /// One board cell: its own piece sprite, a guide marker and the collider that accepts a
    /// dragged piece's anchor block.
    /// </summary>
    public class TableCell : MonoBehaviour
    {
        [Required]
        public SpriteRenderer piece;

        [Required]
        [SerializeField]
        private SpriteRenderer guide;

        [Required]
        [SerializeField]
        private BoxCollider2D cellCollider;

        private TableCellEvent _cellEvent;
        /// <summary>
        /// Sprite shown before a hover preview swapped it; null means there is nothing to restore.
        /// </summary>
        private Sprite _previousSprite;

        public int CellIndex { get; private set; }
        /// <summary>
        /// TableManager sets this right after InitCell, and every state check here reads it.
        /// </summary>
        public CellData CellData { get; set; }

        public void InitCell(int index, TableCellEvent cellEvent)
        {
            CellIndex = index;
            _cellEvent = cellEvent;
        }

        /// <summary>
        /// Copies the saved cell, so later changes do not write back into the saved state.
        /// </summary>
        public void InitPiece(CellData cellData)
        {
            var isFilled = cellData.cellState == CellData.CellStateEnum.Filled;
            // Only Filled carries over; a saved Prefill or Empty cell loads as Empty.
            CellData.ChangeState(isFilled ? CellData.CellStateEnum.Filled : CellData.CellStateEnum.Empty);
            CellData.ChangeColor(cellData.cellColor);
            // The colour sprite is loaded even for empty cells, so a later ShowPiece displays the
            // saved colour.
            piece.sprite = Resources.Load<Sprite>("Blocks/" + cellData.cellColor);
            ShowPiece(isFilled);
        }

        public void ClearCell()
        {
            CellData.ChangeState(CellData.CellStateEnum.Empty);
            ShowPiece(false);
            ShowGuide(false);
        }

        public void ShowPiece(bool isShow = true)
        {
            // Stops tweens on the renderer and resets the scale and tint that breaking or greying
            // leaves behind, so a reused cell looks fresh.
            piece.DOKill();
            piece.transform.localScale = Vector3.one;
            piece.color = Color.white;
            piece.gameObject.SetActive(isShow);
            // Forgetting the saved sprite means a later RestorePreviousSprite does nothing.
            _previousSprite = null;
        }

        public void ShowGuide(bool isShow = true)
        {
            guide.gameObject.SetActive(isShow);
        }

        /// <summary>
        /// Takes over a block of the dropped piece, slides it onto this cell, then shows the cell's
        /// own piece in its place.
        /// </summary>
        public void AddPiece(SpriteRenderer block, Action onComplete = null)
        {
            block.transform.SetParent(transform);
            // The 0.1 s slide ends by copying the block's sprite onto the cell and destroying the
            // moved block; from SetParent on, the cell owns that block object.
            block.transform.DOMove(transform.position, 0.1f).OnComplete(() =>
            {
                piece.sprite = block.sprite;
                Destroy(block.gameObject);
                ShowPiece();
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Cells farther from the placed piece break later, so a clear ripples outwards.
        /// </summary>
        public void BreakPiece(float range)
        {
            // Here range is a distance in cells, and each cell adds 0.05 s of delay: a cell 4 away
            // starts 0.2 s later. The sprite is hidden once it has shrunk to zero.
            piece.transform.DOScale(0f, 0.2f).SetDelay(range * 0.05f).OnComplete(() => piece.gameObject.SetActive(false));
        }

        public void DoGrayScale(float moveInDuration, float convertDuration, float moveOutDuration)
        {
            // Waits moveInDuration, fades to gray over convertDuration, then shrinks to 0.9 over
            // moveOutDuration; EndTable reports the last two added together as the effect's
            // length.
            piece.DOColor(Color.gray, convertDuration).SetDelay(moveInDuration).OnComplete(() =>
            {
                piece.transform.DOScale(0.9f, moveOutDuration);
            });
        }

        public void DoClearSequence(int index, float delay)
        {
            // Empty cells are skipped. Other cells shrink with a stagger of index times delay, so
            // index 10 with a delay of 0.03 starts at 0.3 s.
            if (CellData.cellState == CellData.CellStateEnum.Empty) return;
            piece.transform.DOScale(0f, 0.2f).SetDelay(index * delay);
        }

        public void DoShowSequence(int index)
        {
            // Scales the whole cell, guide included, up from zero; index 20 starts after 0.2 s.
            transform.localScale = Vector3.zero;
            transform.DOScale(1f, 0.2f).SetDelay(index * 0.01f);
        }

        public void SetActiveCollier(bool isActive)
        {
            cellCollider.enabled = isActive;
        }

        public void ChangeHoldPieceSprite(Sprite sprite)
        {
            // Only the first swap saves the original sprite, so several swaps during one hover
            // still restore the sprite from before the hover.
            if (_previousSprite == null)
            {
                _previousSprite = piece.sprite;
            }
            piece.sprite = sprite;
        }

        public void RestorePreviousSprite()
        {
            if (_previousSprite == null) return;
            piece.sprite = _previousSprite;
            _previousSprite = null;
        }

        /// <summary>
        /// These three relays are how the drag code reaches TableManager; they need InitCell to
        /// have run first.
        /// </summary>
        public void EnterBlock()
        {
            _cellEvent.OnBlockEnterCellEvent(this);
        }

        public void ExitBlock()
        {
            _cellEvent.OnBlockExitCellEvent(this);
        }

        public void DropBlock(BlockPiece blockPiece)
        {
            _cellEvent.OnBlockAddToCellEvent(this, blockPiece);
        }
    }
}
