using System;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleBlock
{
    /// <summary>
    /// Any state other than Empty counts toward a full line.
    /// </summary>
    [Serializable]
    public class CellData
    {
        public enum CellStateEnum
        {
            Empty,
            Filled,
            Prefill
        }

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
    /// Callbacks that the board hands to each cell for drop, enter and exit.
    /// </summary>
    public class TableCellEvent
    {
        public Action<TableCell, BlockPiece> OnBlockAddToCellEvent;
        public Action<TableCell> OnBlockEnterCellEvent;
        public Action<TableCell> OnBlockExitCellEvent;
    }
}
