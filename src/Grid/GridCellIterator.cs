/*
 * A walking position on a Grid2: the cell it started from, that cell's column and row, and the
 * column and row it has moved to. Grid2.GetCellID(iterator) turns the position back into a cell.
 */
namespace Carbon.Core.Grid
{
	public struct GridCellIterator
	{
		public readonly GridCellID InitialCell;
		public readonly IntVector2 InitialCellVector;
		public IntVector2 position;

		public GridCellIterator( Grid2 grid, GridCellID initialCell )
		{
			InitialCell = initialCell;
			InitialCellVector = new IntVector2( grid.ColumnIndex( initialCell ), grid.RowIndex( initialCell ) );
			position = InitialCellVector;
		}
	}
}
