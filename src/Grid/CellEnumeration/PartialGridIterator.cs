/*
 * Visits an inclusive rectangle of cells in row-major order, column by column within a row and
 * then row by row. The position starts one column before the first cell, so the first MoveNext
 * lands on that cell. From (1, 2) to (2, 3) it yields (1, 2), (2, 2), (1, 3) and (2, 3), then
 * returns false, as every later call does.
 */
using System.Collections;
using System.Collections.Generic;

namespace Carbon.Core.Grid.CellEnumeration
{
    public struct PartialGridIterator : IEnumerator<GridCellID>
    {
        private readonly Grid2 mGrid;
        private readonly int mFromCellColumn; // Inclusive
        private readonly int mFromCellRow; // Inclusive

        private readonly int mToCellColumn; // Inclusive
        private readonly int mToCellRow; // Inclusive

        private int mCurrentRow;
        private int mCurrentColumn;

        public PartialGridIterator(Grid2 grid, GridCellID fromInclusiveCell, GridCellID toInclusiveCell)
        {
            mGrid = grid;

            mFromCellColumn = GridCellCoordinates.ColumnIndex(fromInclusiveCell, grid.ColumnCount);
            mFromCellRow = GridCellCoordinates.RowIndex(fromInclusiveCell, grid.ColumnCount);

            mToCellColumn = GridCellCoordinates.ColumnIndex(toInclusiveCell, grid.ColumnCount);
            mToCellRow = GridCellCoordinates.RowIndex(toInclusiveCell, grid.ColumnCount);

            mCurrentColumn = mFromCellColumn - 1;
            mCurrentRow = mFromCellRow;
        }

        internal int CurrentColumn
        {
            get
            {
                return mCurrentColumn;
            }
        }

        internal int CurrentRow
        {
            get
            {
                return mCurrentRow;
            }
        }

        /// <summary>
        /// Builds a new ID on each read. Before the first MoveNext with a start column of 0, the
        /// column is -1, so the GridCellID constructor logs an error and returns None.
        /// </summary>
        public GridCellID Current
        {
            get
            {
                GridCellID current = new GridCellID(mCurrentColumn, mCurrentRow, mGrid.ColumnCount);

                return current;
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }

        public void Dispose()
        {
            // Nothing to dispose.
        }

        public bool MoveNext()
        {
            mCurrentColumn++;
            // Wrapping resets the column to the start column and moves down one row; the bounds
            // check then rejects a row past the end.
            if (mCurrentColumn > mToCellColumn)
            {
                mCurrentColumn = mFromCellColumn;
                mCurrentRow++;
            }

            bool isValid = mCurrentRow >= mFromCellRow && mCurrentRow <= mToCellRow
                && mCurrentColumn >= mFromCellColumn && mCurrentColumn <= mToCellColumn;

            return isValid;
        }

        public void Reset()
        {
            mCurrentRow = mFromCellRow;
            mCurrentColumn = mFromCellColumn - 1;
        }
    }
}
