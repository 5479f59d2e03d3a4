/*
 * Enumerates GridInteriorVertex values by walking a rectangle of cells with a PartialGridIterator
 * and turning each visited column and row into a vertex. The public constructor covers every cell
 * of the grid. The factory methods take one cell or an inclusive cell range instead, which the
 * private constructor widens by one column on each side and one row upward before clamping it to
 * the grid.
 */
using Carbon.Core.Pathfinding;
using System.Collections;
using System.Collections.Generic;

namespace Carbon.Core.Grid.CellEnumeration
{
    public struct GridInteriorVertexIterator : IEnumerator<GridInteriorVertex>
    {
        private PartialGridIterator mSubgridIterator;

        public GridInteriorVertexIterator(Grid2 grid)
        {
            GridCellID fromCell = new GridCellID(0, 0, grid.ColumnCount);
            GridCellID toCell = new GridCellID(grid.ColumnCount - 1, grid.RowCount - 1, grid.ColumnCount);
            mSubgridIterator = new PartialGridIterator(grid, fromCell, toCell);
        }

        public static GridInteriorVertexIterator MakeIteratorForAdjacentInteriorVertices(Grid2 grid, GridCellID cell)
        {
            var fromCell = cell;
            var toCell = cell;
            return new GridInteriorVertexIterator(fromCell, toCell, grid);
        }

        public static GridInteriorVertexIterator MakeIteratorForVerticesWithinSubRegion(Grid2 grid, GridCellID fromInclusive, GridCellID toInclusive)
        {
            return new GridInteriorVertexIterator(fromInclusive, toInclusive, grid);
        }

        private GridInteriorVertexIterator(GridCellID fromCell, GridCellID toCell, Grid2 grid)
        {
            // For one cell at column 3, row 2 of a 10 by 10 grid, the range becomes columns 2 to 4
            // and rows 2 to 3, which gives six vertices. At column 0 the lower column clamps to 0,
            // and on the last row the upper row clamps to that row.
            fromCell = ClampedFromCell(fromCell, grid);
            toCell = ClampedToCell(toCell, grid);

            mSubgridIterator = new PartialGridIterator(grid, fromCell, toCell);
        }

        private static GridCellID ClampedFromCell(GridCellID fromCell, Grid2 grid)
        {
            int column = GridCellCoordinates.ColumnIndex(fromCell, grid.ColumnCount) - 1;
            int row = GridCellCoordinates.RowIndex(fromCell, grid.ColumnCount);
            return GetClampedCell(column, row, grid);
        }

        private static GridCellID ClampedToCell(GridCellID toCell, Grid2 grid)
        {
            int column = GridCellCoordinates.ColumnIndex(toCell, grid.ColumnCount) + 1;
            int row = GridCellCoordinates.RowIndex(toCell, grid.ColumnCount) + 1;
            return GetClampedCell(column, row, grid);
        }

        /// <summary>
        /// Pulls each coordinate into 0 to count - 1, so the GridCellID constructor below does not
        /// take its error path.
        /// </summary>
        private static GridCellID GetClampedCell(int column, int row, Grid2 grid)
        {
            if(column < 0)
                column = 0;
            if(column >= grid.ColumnCount)
                column = grid.ColumnCount - 1;

            if(row < 0)
                row = 0;
            if(row >= grid.RowCount)
                row = grid.RowCount - 1;

            var cell = new GridCellID(column, row, grid.ColumnCount);
            return cell;
        }

        public GridInteriorVertex Current
        {
            get
            {
                // Reads the raw column and row instead of decoding Current, so no GridCellID is
                // built for each vertex.
                return new GridInteriorVertex(mSubgridIterator.CurrentColumn, mSubgridIterator.CurrentRow);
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
            return mSubgridIterator.MoveNext();
        }

        public void Reset()
        {
            mSubgridIterator.Reset();
        }
    }
}
