/*
 * Runs the 8 by 8 board. It spawns the cells once, loads or clears their state, previews and
 * places dragged or replayed pieces, and clears full rows and columns. A piece fits at a cell when
 * every non-zero entry of its block grid, offset from the piece's anchor, lands on a board cell
 * that is not Filled. Placing sets those cells to Filled and tweens the piece's blocks in. When
 * the anchor block lands, full lines are found, broken outward from the anchor, and the placement
 * is reported. Cells are indexed as column plus row times 8, so index 27 is column 3, row 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PuzzleBlock
{
    public class TableManager : MonoBehaviour, ITableManager
    {
        [SerializeField]
        private TableCell cellPrefab;
        /// <summary>
        /// When set, AddBlockToTable does not call the piece's OnEndDrag.
        /// </summary>
        [SerializeField]
        private bool isAutoTable;
        /// <summary>
        /// Sends false when a placement starts and true once its line-clear pass has run.
        /// </summary>
        public IObservable<bool> ActiveInputObservable { get; private set; }
        /// <summary>
        /// Piece data of each placement, sent once the anchor block has landed and BreakBlock has
        /// been started.
        /// </summary>
        public IObservable<PieceData> AddBlockPieceObservable { get; private set; }
        public IObservable<int> AddTableCellObservable { get; private set; }
        /// <summary>
        /// Sends the number of full columns plus full rows, with the praise position. It is sent
        /// even when no line is full, with a count of 0.
        /// </summary>
        public IObservable<Tuple<int, Vector3>> ClearLineObservable { get; private set; }

        /// <summary>
        /// Filled in row-major order, so a cell's list position equals its CellIndex.
        /// </summary>
        private readonly List<TableCell> cellList = new List<TableCell>();
        /// <summary>
        /// Buffer reused for the cells that BreakBlock collects.
        /// </summary>
        private readonly List<int> breakCellIndexList = new List<int>();
        /// <summary>
        /// Cell the current hover preview is drawn from, or null when there is no preview.
        /// </summary>
        private TableCell _currentSelectTableCell;
        private int _lastAnchorX;
        private int _lastAnchorY;
        /// <summary>
        /// Counts of full columns and rows from the last clear scan; the coroutines write them and
        /// BreakBlockFromIndexList reads them.
        /// </summary>
        private int _columnCount;
        private int _rowCount;
        /// <summary>
        /// Cells are spawned once, and later InitTableCell calls reuse them.
        /// </summary>
        private bool _isInitCell;
        private Subject<bool> _activeInputSubject;
        private Subject<PieceData> _addBlockPieceSubject;
        private Subject<int> _addTableCellSubject;
        private Subject<Tuple<int, Vector3>> _clearLineSubject;
        /// <summary>
        /// Owns all four subjects so that OnDestroy disposes them together.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public void Awake()
        {
            _activeInputSubject = new Subject<bool>().AddTo(_disposables);
            _addTableCellSubject = new Subject<int>().AddTo(_disposables);
            _addBlockPieceSubject = new Subject<PieceData>().AddTo(_disposables);
            _clearLineSubject = new Subject<Tuple<int,Vector3>>().AddTo(_disposables);
            ActiveInputObservable = _activeInputSubject.AsObservable();
            AddBlockPieceObservable = _addBlockPieceSubject.AsObservable();
            AddTableCellObservable = _addTableCellSubject.AsObservable();
            ClearLineObservable = _clearLineSubject.AsObservable();
        }

        private void OnDestroy()
        {
            _disposables.Dispose();
        }
        
        /// <summary>
        /// Spawns the cells if needed, empties every cell, then copies saved states onto cells by
        /// list position.
        /// </summary>
        public void InitTableCell(TableState tableState = null)
        {
            SpawnCell();
            ClearTable();

            if (tableState == null)
                return;
            
            for (var i = 0; i < tableState.cellDataList.Count; i++)
            {
                cellList[i].InitPiece(tableState.cellDataList[i]);
            }
        }

        public void ShowGuideMove(BlockPiece blockToCheck)
        {
            for (int i = 0; i < cellList.Count; i++)
            {
                // Filled cells are skipped before the full fit check runs.
                if(cellList[i].CellData.cellState == CellData.CellStateEnum.Filled) continue;
                if (CheckEmptySpace(i, blockToCheck.CurrentPieceData))
                {
                    ShowGuideMove(i, blockToCheck);
                }
            }
        }
        
        /// <summary>
        /// Counts the anchor cells the piece fits at; 0 means it cannot be placed anywhere.
        /// </summary>
        public int CheckForAvailableMove(PieceData pieceData)
        {
            var count = 0;
            for (var i = 0; i < cellList.Count; i++)
            {
                if(cellList[i].CellData.cellState == CellData.CellStateEnum.Filled) continue;
                if (CheckEmptySpace(i, pieceData))
                {
                    count++;
                }
            }

            return count;
        }

        public float EndTable()
        {
            // Greys every filled cell at once, with no delay, and returns the effect's length:
            // 1.25 + 0.5 = 1.75 s.
            var moveInDuration = 0f;
            var convertDuration = 1.25f;
            var moveOutDuration = 0.5f;
            for (var i = 0; i < cellList.Count; i++)
            {
                if(cellList[i].CellData.cellState != CellData.CellStateEnum.Filled) continue;
                cellList[i].DoGrayScale(moveInDuration, convertDuration, moveOutDuration); 
            }

            return convertDuration + moveOutDuration;
        }

        public float ClearTableSequence()
        {
            // Walks the offsets GameHelper.Spiral supplies, relative to cell 27, and shrinks cells
            // in that order with 0.03 s between steps. For example, offset (1, -1) maps to 1 - 8 +
            // 27 = 20.
            var index = 0;
            var delay = 0.03f;
            var centerIndex = 3 * 8 + 3;

            GameHelper.Spiral(8, 8, (x, y) =>
            {
                var cellIndex = x + y * 8 + centerIndex;
                // Offsets that fall outside the list are skipped and do not advance the stagger;
                // empty cells still advance it.
                if(cellIndex < 0 || cellIndex > cellList.Count - 1)
                    return;
                cellList[cellIndex].DoClearSequence(index, delay);
                index++;
            });

            // If all 64 cells are visited, this returns 64 × 0.03 = 1.92 s.
            return delay * index;
        }
        
        public void GetCurrentTableState(TableState tableState)
        {
            // Adds the live CellData objects themselves, so later board changes also show up in
            // this state.
            tableState.cellDataList.Clear();
            for (var i = 0; i < cellList.Count; i++)
            {
                tableState.cellDataList.Add(cellList[i].CellData);
            }
        }

        public void ShowTableCellSequence()
        {
            var index = 0;
            // Reveals cells along anti-diagonals from the top-left, with i as column plus row and
            // j as the column. Diagonal 2 shows cells 16, 9 and 2 in that order, each 0.01 s after
            // the previous one.
            for (int i = 0; i < 8 * 2; i++)
            {
                for (int j = 0; j <= i; j++)
                {
                    var cellIndex = j + (i - j) * 8;
                    // Past column 7 the index would wrap into the next row's cells.
                    if (j > 7 || cellIndex < 0 || cellIndex > cellList.Count - 1)
                        continue;
                    cellList[cellIndex].DoShowSequence(index);
                    index++;
                }
            }
        }

        /// <summary>
        /// Enables the colliders of listed cells and disables the rest, or the reverse when
        /// isActive is false.
        /// </summary>
        public void SetActiveTableCells(List<int> indexList, bool isActive)
        {
            for (var i = 0; i < cellList.Count; i++)
            {
                if(indexList.Contains(cellList[i].CellIndex))
                {
                    cellList[i].SetActiveCollier(isActive);
                }
                else
                {
                    cellList[i].SetActiveCollier(!isActive);
                }
            }
        }
        
        public void SetActiveTableCells(bool isActive)
        {
            for (var i = 0; i < cellList.Count; i++)
            {
                cellList[i].SetActiveCollier(isActive);
            }
        }
        
        /// <summary>
        /// Uses the BlockPiece's own anchor; the other ShowGuideMove calls this only after
        /// CheckEmptySpace has passed for this cell.
        /// </summary>
        public void ShowGuideMove(int cellIndex, BlockPiece blockPiece)
        {
            var pieceData = blockPiece.CurrentPieceData;
            var anchorX = blockPiece.AnchorX;
            var anchorY = blockPiece.AnchorY;

            for (int i = 0; i < pieceData.blockInfos.GetLength(0); i++)
            {
                for (int j = 0; j < pieceData.blockInfos.GetLength(1); j++)
                {
                    var currentCellIndex = cellIndex + (i - anchorX) + (j - anchorY) * 8;
                    if (pieceData.blockInfos[i, j] != 0)
                    {
                        cellList[currentCellIndex].ShowGuide();
                    }
                }
            }
        }

        /// <summary>
        /// Looks the cell up by CellIndex and places the piece only if it fits. It returns false
        /// for an unknown index or a blocked spot, leaving the piece as it was.
        /// </summary>
        public bool AddBlockToTableCell(int tableCellIndex, BlockPiece blockPiece)
        {
            TableCell currentCell = null;
            for (var i = 0; i < cellList.Count; i++)
            {
                if (tableCellIndex == cellList[i].CellIndex)
                {
                    currentCell = cellList[i];
                    break;
                }
            }

            if (currentCell == null)
                return false;

            if (CheckEmptySpace(currentCell.CellIndex, blockPiece.CurrentPieceData))
            {
                AddBlockToTable(currentCell, blockPiece);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Falls back to the board's own position for an unknown index.
        /// </summary>
        public Vector3 GetTableCellPosition(int tableCellIndex)
        {
            TableCell currentCell = null;
            for (var i = 0; i < cellList.Count; i++)
            {
                if (tableCellIndex == cellList[i].CellIndex)
                {
                    currentCell = cellList[i];
                    break;
                }
            }

            return currentCell == null ? transform.position : currentCell.transform.position;
        }

        private void AddBlockToTable(TableCell tableCell, BlockPiece blockPiece)
        {
            // Input stays off from here until the end of BreakBlockFromIndexList, after the anchor
            // block's tween.
            _activeInputSubject.OnNext(false);
            var pieceData = blockPiece.CurrentPieceData;
            _lastAnchorX = blockPiece.AnchorX;
            _lastAnchorY = blockPiece.AnchorY;
            
            for (int i = 0; i < pieceData.blockInfos.GetLength(0); i++)
            {
                for (int j = 0; j < pieceData.blockInfos.GetLength(1); j++)
                {
                    var currentCellIndex = tableCell.CellIndex + (i - _lastAnchorX) + (j - _lastAnchorY) * 8;
                    if (pieceData.blockInfos[i, j] != 0)
                    {
                        // State changes at once, before any tween ends, so checks run in the
                        // meantime already see these cells as Filled; each sprite stays hidden
                        // until its block arrives.
                        cellList[currentCellIndex].CellData.ChangeState(CellData.CellStateEnum.Filled);
                        cellList[currentCellIndex].CellData.ChangeColor(blockPiece.CurrentColorEnum);
                        cellList[currentCellIndex].ShowPiece(false);
                        cellList[currentCellIndex].ShowGuide(false);
                        // Only the anchor block's tween triggers the clear check and the events,
                        // so the grid entry at the anchor must be non-zero for them to fire.
                        if (i == _lastAnchorX && j == _lastAnchorY)
                        {
                            cellList[currentCellIndex].AddPiece((blockPiece.GetPiece(i, j)),
                                () => OnCompleteAddPiece(pieceData, tableCell.CellIndex));
                        }
                        else
                        {
                            cellList[currentCellIndex].AddPiece((blockPiece.GetPiece(i, j)));
                        }
                    }
                }
            }
            
            // The piece leaves the tray at once; the block renderers it handed over now belong to
            // the cells.
            blockPiece.IsActive = false;
            blockPiece.ClearListReference();
            blockPiece.gameObject.SetActive(false);      
            if(!isAutoTable)
                blockPiece.OnEndDrag();
        }

        private void SpawnCell()
        {
            // Cells are 0.83 units apart and centred on the board: column j sits at x = (j - 3.5)
            // × 0.83 and row i at y = (3.5 - i) × 0.83, so cell 0 is top-left.
            if(_isInitCell)
                return;

            var cellEvent = new TableCellEvent()
            {
                OnBlockAddToCellEvent = OnBlockAddToCellAction,
                OnBlockEnterCellEvent = OnBlockEnterCellEvent,
                OnBlockExitCellEvent = OnBlockExitCellEvent
            };
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    var cell = Instantiate(cellPrefab);
                    cell.transform.position = new Vector3((-3.5f + j), (3.5f - i)) * 0.83f;
                    // With worldPositionStays false, the position set above becomes the local
                    // position under the board.
                    cell.transform.SetParent(transform, false);
                    // The names are 1-based, while CellIndex is 0-based.
                    cell.name = $"TableCell {j + i * 8 + 1}";
                    cellList.Add(cell);
                    // CellIndex equals the list position, which the lookups by index rely on.
                    cell.InitCell(cellList.Count - 1, cellEvent);
                    cell.CellData = new CellData
                    {
                        cellState = CellData.CellStateEnum.Empty,
                    };
                }
            }

            _isInitCell = true;
        }
        
        /// <summary>
        /// Drop from the drag code: the piece is placed only if it fits, and a failed drop changes
        /// nothing here.
        /// </summary>
        private void OnBlockAddToCellAction(TableCell tableCell, BlockPiece blockPiece)
        {
            var cellIndex = tableCell.CellIndex;
            if (CheckEmptySpace(cellIndex, blockPiece.CurrentPieceData))
            {
                AddBlockToTable(tableCell, blockPiece);
            }
        }

        /// <summary>
        /// Hover preview. When the dragged piece fits, its sprite is drawn on the cells it would
        /// cover and they are marked Prefill. Because the clear scan treats Prefill as occupied,
        /// every cell in a line that would clear then shows the piece's sprite.
        /// </summary>
        private void OnBlockEnterCellEvent(TableCell tableCell)
        {
            // Re-entering the same cell keeps the existing preview.
            if(_currentSelectTableCell == tableCell)
                return;
            var blockPiece = BaseDragAndDropItem.draggedItem as BlockPiece;
            if (blockPiece == null)
                return;
            
            if (!CheckEmptySpace(tableCell.CellIndex, blockPiece.CurrentPieceData))
               return;
            
            var pieceData = blockPiece.CurrentPieceData;
            var anchorX = blockPiece.AnchorX;
            var anchorY = blockPiece.AnchorY;
            _currentSelectTableCell = tableCell;
            for (int i = 0; i < pieceData.blockInfos.GetLength(0); i++)
            {
                for (int j = 0; j < pieceData.blockInfos.GetLength(1); j++)
                {
                    var currentCellIndex = tableCell.CellIndex + (i - anchorX) + (j - anchorY) * 8;
                    if (pieceData.blockInfos[i, j] != 0)
                    {        
                        cellList[currentCellIndex].ShowPiece();
                        cellList[currentCellIndex].piece.sprite = blockPiece.CurrentSprite;  
                        cellList[currentCellIndex].CellData.ChangeState(CellData.CellStateEnum.Prefill);
                    }
                }
            }

            // Cells the scan reports take the piece sprite, and their originals are saved for
            // RestorePreviousSprite.
            CheckForClearObservable().Subscribe((index =>
            {
                cellList[index].ChangeHoldPieceSprite(blockPiece.CurrentSprite);
            }));
        }

        /// <summary>
        /// Removes the whole preview: non-filled cells go back to Empty and hidden, and filled
        /// cells get their sprite back. Does nothing without a dragged piece or an active preview.
        /// </summary>
        private void OnBlockExitCellEvent(TableCell tableCell)
        {
            var blockPiece = BaseDragAndDropItem.draggedItem as BlockPiece;
            if (blockPiece == null || _currentSelectTableCell == null)
                return;
            
            _currentSelectTableCell = null;
            for (var i = 0; i < cellList.Count; i++)
            {
                if (cellList[i].CellData.cellState != CellData.CellStateEnum.Filled)
                {
                    cellList[i].CellData.ChangeState(CellData.CellStateEnum.Empty);
                    cellList[i].ShowPiece(false);
                }
                else
                {
                    cellList[i].RestorePreviousSprite();
                }
            }
        }

        private void OnCompleteAddPiece(PieceData pieceData, int anchorIndex)
        {
            // Order matters: the break starts first, then the anchor cell is announced, then the
            // piece data.
            BreakBlock(anchorIndex);
            _addTableCellSubject.OnNext(anchorIndex);
            _addBlockPieceSubject.OnNext(pieceData);
        }
        
        private void BreakBlock(int anchorIndex)
        {
            // Collects every cell of the full columns and rows, then breaks them all once the scan
            // completes; that completion also runs when nothing is full.
            breakCellIndexList.Clear();

            CheckForClearObservable()
                .Subscribe((index =>
                {
                    breakCellIndexList.Add(index);
                }), () =>
                {
                    BreakBlockFromIndexList(breakCellIndexList, anchorIndex);
                });
        }

        private void BreakBlockFromIndexList(List<int> indexList, int anchorIndex)
        {
            var index = GetPraiseIndex(indexList, anchorIndex);
            var position = cellList[index].transform.position;
            // The count is full columns plus full rows, so one row and one column give 2 while 15
            // distinct cells break.
            _clearLineSubject.OnNext(new Tuple<int, Vector3>(_rowCount + _columnCount, position));
            for (int i = 0; i < indexList.Count; i++)
            {
                // Each cell's break delay grows with its distance from the anchor cell.
                cellList[indexList[i]].BreakPiece(CalculateRange(cellList[indexList[i]].CellIndex, anchorIndex));
                // State clears at once, while the shrink tween is still running.
                cellList[indexList[i]].CellData.ChangeState(CellData.CellStateEnum.Empty);
            }
            _activeInputSubject.OnNext(true);
        }

        /// <summary>
        /// Picks the breaking cell nearest the anchor that lies off the outer ring, meaning columns
        /// and rows 1 to 6; on a tie, the earlier cell wins. If none qualifies and the anchor is on
        /// the ring, it searches for the nearest off-ring cell that is neither breaking nor filled.
        /// If that finds nothing, the anchor is kept.
        /// </summary>
        private int GetPraiseIndex(List<int> indexList, int anchorIndex)
        {
            var result = anchorIndex;
            var range = float.MaxValue;
            var clampRange = 1;
            for (var i = 0; i < indexList.Count; i++)
            {
                var tempRange = CalculateRange(anchorIndex, indexList[i]);
                if (tempRange >= range || !CheckPraisePosition(indexList[i], clampRange))
                    continue;
                range = tempRange;
                result = indexList[i];
            }

            if (result == anchorIndex && !CheckPraisePosition(anchorIndex, clampRange))
            {
                range = int.MaxValue;
                for (var i = 0; i < cellList.Count; i++)
                {
                    if(indexList.Contains(cellList[i].CellIndex)) 
                        continue;
                    var tempRange = CalculateRange(anchorIndex, cellList[i].CellIndex);
                    if (tempRange >= range || !CheckPraisePosition(cellList[i].CellIndex, clampRange) || cellList[i].CellData.cellState == CellData.CellStateEnum.Filled)
                        continue;
                    range = tempRange;
                    result = cellList[i].CellIndex;
                }
            }

            return result;
        }

        /// <summary>
        /// True when the cell is at least clampRange cells from every edge. With 1, that means
        /// columns and rows 1 to 6: index 9 passes, index 8 (column 0) fails.
        /// </summary>
        private bool CheckPraisePosition(int index, int clampRange)
        {
            var x = index % 8;
            var y = index / 8;
            return !(x < clampRange || y < clampRange || x > 7 - clampRange || y > 7 - clampRange);
        }

        private void ClearTable()
        {
            for (int i = 0; i < cellList.Count; i++)
            {
                cellList[i].ClearCell();
            }
        }
        
        private IObservable<int> CheckForClearObservable()
        {
            // Column cells come first, then row cells, and Distinct reports a crossing cell once.
            // Each subscription reruns both scans and resets the counts.
            return Observable.Concat(
                    Observable.FromCoroutineValue<int>(CheckForColoumnClear),
                    Observable.FromCoroutineValue<int>(CheckForRowClear))
                .Distinct();
        }
        
        /// <summary>
        /// Yields every index of each column that has no Empty cell, top to bottom, and counts
        /// those columns.
        /// </summary>
        private IEnumerator<int> CheckForColoumnClear()
        {
            const int colSize = 8;
            const int rowSize = 8;
            _columnCount = 0;
            for (int i = 0; i < colSize; i++)
            {
                bool canClear = true;
                for (int j = 0; j < rowSize; j++)
                {
                    var cellData = cellList[i + j * rowSize].CellData;
                    if (cellData.cellState == CellData.CellStateEnum.Empty)
                    {
                        canClear = false;
                        break;
                    }
                }
                if (canClear)
                {
                    _columnCount++;
                    for (int j = 0; j < rowSize; j++)
                    {
                        yield return i + j * rowSize;
                    }
                }
            }
        }

        /// <summary>
        /// Yields every index of each row that has no Empty cell, left to right, and counts those
        /// rows.
        /// </summary>
        private IEnumerator<int> CheckForRowClear()
        {
            const int rowSize = 8;
            const int colSize = 8;
            _rowCount = 0;
            for (int i = 0; i < rowSize; i++)
            {
                bool canClear = true;
                for (int j = 0; j < colSize; j++)
                {
                    var cellData = cellList[j + i * colSize].CellData;
                    if (cellData.cellState == CellData.CellStateEnum.Empty)
                    {
                        canClear = false;
                        break;
                    }
                }

                if (canClear)
                {
                    _rowCount++;
                    for (int j = 0; j < colSize; j++)
                    {
                        yield return j + i * colSize;
                    }
                }
            }
        }
        
        /// <summary>
        /// Fits when every grid entry's target lies on the board and non-zero entries cover only
        /// non-Filled cells, so Prefill counts as free. Zero entries must also stay on the board,
        /// so a grid's empty border cannot hang off the edge.
        /// </summary>
        private bool CheckEmptySpace(int cellIndex, PieceData pieceData)
        {
            var anchorX = pieceData.AnchorX;
            var anchorY = pieceData.AnchorY;
            for (int i = 0; i < pieceData.blockInfos.GetLength(0); i++)
            {
                for (int j = 0; j < pieceData.blockInfos.GetLength(1); j++)
                {
                    // Grid entry (i, j) is offset i - anchorX in columns and j - anchorY in rows.
                    // From cell 27 with anchor (1, 0), entry (0, 1) targets 27 - 1 + 8 = 34.
                    var tempIndex = cellIndex + (i - anchorX) + (j - anchorY) * 8;
                    
                    if (tempIndex > cellList.Count - 1 || tempIndex < 0 ||
                        (cellList[tempIndex].CellData.cellState == CellData.CellStateEnum.Filled
                         && pieceData.blockInfos[i, j] != 0))
                    {
                        return false;
                    }

                    // Column and row are checked separately because the flat index wraps: from
                    // cell 7, a column offset of +1 gives index 8, which is in range but on the
                    // next row.
                    var tempX = cellIndex % 8 + (i - anchorX);
                    var tempY = cellIndex / 8 + (j - anchorY);
                    if (tempY < 0 || tempY > 7 || tempX < 0 || tempX > 7)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private float CalculateRange(int beginCellIndex, int endCellIndex)
        {
            // Euclidean distance in cells: cells 0 and 27 (columns 0 and 3, rows 0 and 3) are
            // sqrt(18) ≈ 4.24 apart.
            var xBegin = beginCellIndex % 8;
            var xEnd = endCellIndex % 8;
            var yBegin = beginCellIndex / 8;
            var yEnd = endCellIndex / 8;

            return Mathf.Sqrt((xEnd - xBegin) * (xEnd - xBegin) + (yEnd - yBegin) * (yEnd - yBegin));
        }
    }
}
