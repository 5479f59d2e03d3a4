/*
 * Undoes GridCellID's row-major packing by subtracting None and the extra one, then taking the
 * remainder and the quotient by the column count; None and a non-positive column count both decode
 * to column 0, row 0.
 */
namespace Carbon.Core.Grid.CellEnumeration
{
    // Recovers the column and row of a cell from its index, given the number of columns of its grid.
    internal static class GridCellCoordinates
    {
        public static int ColumnIndex(GridCellID cell, int numColumns)
        {
            if (cell.IndexID == GridCellID.None.IndexID || numColumns <= 0)
                return 0;

            return (int)((cell.IndexID - GridCellID.None.IndexID - 1) % (uint)numColumns);
        }

        public static int RowIndex(GridCellID cell, int numColumns)
        {
            if (cell.IndexID == GridCellID.None.IndexID || numColumns <= 0)
                return 0;

            return (int)((cell.IndexID - GridCellID.None.IndexID - 1) / (uint)numColumns);
        }
    }
}
