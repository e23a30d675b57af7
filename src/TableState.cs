/*
 * Holds a board's cells as a serializable list, wrapped once more in TableSerializedState.
 */
using System;
using System.Collections.Generic;

namespace PuzzleBlock
{
    [Serializable]
    public class TableState
    {
        public List<CellData> cellDataList = new List<CellData>();
    }

    [Serializable]
    public class TableSerializedState
    {
        public TableState tableState;
    }
}
