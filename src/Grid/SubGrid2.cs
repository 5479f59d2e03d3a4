/*
 * Presents a rectangular window of a parent Grid2 as its own IGrid2: a local Grid2 with the
 * window's size and the parent's topology does the index arithmetic, while world cell IDs go in
 * and out. Each lookup turns the world cell into a local one by subtracting the bottom-left cell's
 * parent column and row, asks the local grid, and turns the local result back by adding them
 * again.
 */
using Carbon.Core.Collections;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Grid
{
	public struct SubGrid2 : IGrid2
	{
		private readonly Grid2 mWorldGrid;
		private readonly Grid2 mLocalGrid;
		/// <summary>
		/// The minimum cell; every world-to-local conversion is measured from its column and row in
		/// the parent grid.
		/// </summary>
		private readonly GridCellID mBottomLeftCell;

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public SubGrid2( Grid2 parentGrid, GridCellID minCell, GridCellID maxCell )
		{
			var minCellCenter = parentGrid.GetCellCenterFromCellID( minCell );
			var maxCellCenter = parentGrid.GetCellCenterFromCellID( maxCell );

			// Cell counts are the distance between the two cell centers in tiles, plus one because
			// both ends are included: centers at x 10 and 40 with TileSize 10 give (40 - 10) / 10
			// + 1 = 4 columns.
			ushort columns = ( ushort )( ( maxCellCenter.x - minCellCenter.x ) / parentGrid.TileSize + 1 );
			ushort rows = ( ushort )( ( maxCellCenter.y - minCellCenter.y ) / parentGrid.TileSize + 1 );

			// Runs only in DEBUG builds, so release builds make no bounds check on the window.
			AssertSubgridFitsInside( parentGrid, minCell, columns, rows );

			mWorldGrid = parentGrid;
			mBottomLeftCell = minCell;
			
			// Sharing the parent's topology makes neighbour and delta queries follow the parent's
			// rules on a grid of the window's size.
			mLocalGrid = new Grid2( columns, rows, parentGrid.Topology );
		}

		public int Columns
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get { return mLocalGrid.Columns; }
		}

		public int Rows
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get { return mLocalGrid.Rows; }
		}

		public int TotalCells
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get { return mLocalGrid.TotalCells; }
		}

		/// <summary>
		/// Returns the column relative to the window: world column 7, in a window whose bottom-left
		/// cell is at column 5, becomes local column 2 before the local grid reports it.
		/// </summary>
		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public int ColumnIndex( GridCellID cellID )
		{
		    var localCellID = WorldToLocalCell( cellID );
		    return mLocalGrid.ColumnIndex( localCellID );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public int RowIndex( GridCellID cellID )
		{
            var localCellID = WorldToLocalCell( cellID );
            return mLocalGrid.RowIndex( localCellID );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void GetCellDelta( GridCellID from, GridCellID to, out int columnIndexDelta, out int rowIndexDelta )
		{
		    var localFrom = WorldToLocalCell( from );
            var localTo = WorldToLocalCell( to );
            mLocalGrid.GetCellDelta( localFrom, localTo, out columnIndexDelta, out rowIndexDelta );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public GridCellID GetCellID( int columnIndex, int rowIndex )
		{
		    // Indices are local to the window; the returned ID is a parent-grid cell.
		    var localCellID = mLocalGrid.GetCellID( columnIndex, rowIndex );
		    return LocalToWorldCell( localCellID );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public GridCellID GetCellID( int cellIndex )
		{
		    var localCellID = mLocalGrid.GetCellID( cellIndex );
		    return LocalToWorldCell( localCellID );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public GridCellID GetCellIDByDelta( GridCellID cellID, int columnIndexDelta, int rowIndexDelta )
		{
            // The delta is applied in local space, so the local grid's bounds govern the result
            // before it is mapped back to the parent.
            var localCellID = WorldToLocalCell( cellID );
            var localNeighbourCell = mLocalGrid.GetCellIDByDelta( localCellID, columnIndexDelta, rowIndexDelta );
            return LocalToWorldCell( localNeighbourCell );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public GridCellID GetNeighbourCellID( GridCellID cellID, GridCellNeighbour neighbour )
		{
            var localCellID = WorldToLocalCell( cellID );
            var localNeighbourCell = mLocalGrid.GetNeighbourCellID( localCellID, neighbour );
            return LocalToWorldCell( localNeighbourCell );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public GridCellID GetCellIDByDirectedDelta( GridCellID cellID, GridCellNeighbour neighbour, int indexDelta )
		{
            var localCellID = WorldToLocalCell( cellID );
            var localNeighbourCell = mLocalGrid.GetCellIDByDirectedDelta( localCellID, neighbour, indexDelta );
            return LocalToWorldCell( localNeighbourCell );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public bool Contains( GridCellID worldCellID )
		{
			// Works directly on parent indices, with the window's bottom-left as the inclusive
			// lower bound and its size as the exclusive upper bound.
			var column = mWorldGrid.ColumnIndex( worldCellID ) - mWorldGrid.ColumnIndex( mBottomLeftCell );
			var row = mWorldGrid.RowIndex( worldCellID ) - mWorldGrid.RowIndex( mBottomLeftCell );

			return column >= 0 && row >= 0 && column < mLocalGrid.Columns && row < mLocalGrid.Rows;
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		private GridCellID WorldToLocalCell( GridCellID cellID )
		{
			var columnIndex = mWorldGrid.ColumnIndex( cellID ) - mWorldGrid.ColumnIndex( mBottomLeftCell );
			var rowIndex = mWorldGrid.RowIndex( cellID ) - mWorldGrid.RowIndex( mBottomLeftCell );

			var id = mLocalGrid.GetCellID( columnIndex, rowIndex );
			return id;
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		private GridCellID LocalToWorldCell( GridCellID cellID )
		{
			// An invalid result from the local grid maps to GridCellID.None and is never offset
			// into a real parent cell.
			if ( !cellID.IsValid )
				return GridCellID.None;

			var worldColumnIndex = mWorldGrid.ColumnIndex( mBottomLeftCell ) + mLocalGrid.ColumnIndex( cellID );
			var worldRowIndex = mWorldGrid.RowIndex( mBottomLeftCell ) + mLocalGrid.RowIndex( cellID );

			return mWorldGrid.GetCellID( worldColumnIndex, worldRowIndex );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		[ Conditional( "DEBUG" ) ]
		private static void AssertSubgridFitsInside( Grid2 parentGrid, GridCellID anchorCell, ushort columns, ushort rows )
		{
			var anchorColumn = parentGrid.ColumnIndex( anchorCell );
			var anchorRow = parentGrid.RowIndex( anchorCell );

			// Top-right corner: anchor column 2 with 4 columns gives column 2 + 4 - 1 = 5.
			var tr_column = anchorColumn + columns - 1;
			var tr_row = anchorRow + rows - 1;

			var trCell = parentGrid.GetCellID( tr_column, tr_row );

			Debug.Assert( parentGrid.ContainsCell( anchorCell ) && parentGrid.ContainsCell( trCell ),
				$"Subgrid max and min cells do not exist; parent grid is {parentGrid.Columns}x{parentGrid.Rows}; at ({anchorColumn},{anchorRow}); subgrid would go from ({anchorColumn},{anchorRow}) to ({tr_column},{tr_row})" );
		}
	}
}
