/*
 * Enumerates the boundary cells of the inclusive rectangle between two cells: the whole first row,
 * then only the first and last column of each middle row, then the whole last row. It assumes the
 * from cell is at or below and left of the to cell in both indices.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Grid
{
    public struct PartialGridBoundaryIterator : IEnumerator< GridCellID >
    {
	    [ MethodImpl( MethodImplOptions.NoInlining ) ]
	    public PartialGridBoundaryIterator( Grid2 grid, GridCellID fromInclusiveCell, GridCellID toInclusiveCell )
	    {
		    mGrid = grid;
			
		    mFromCellColumn = grid.ColumnIndex( fromInclusiveCell );
		    mFromCellRow = grid.RowIndex( fromInclusiveCell );
			
		    mToCellColumn = grid.ColumnIndex( toInclusiveCell );
		    mToCellRow = grid.RowIndex( toInclusiveCell );

			mCurrentRow = mFromCellRow;
			// Starts one column before the first cell so the first MoveNext lands on
			// fromInclusiveCell.
			mCurrentColumn = mFromCellColumn - 1;
		    
	    }

	    public GridCellID Current
	    {
		    [ MethodImpl( MethodImplOptions.NoInlining ) ]
		    get { return mGrid.GetCellID( mCurrentColumn, mCurrentRow ); }
	    }

	    object IEnumerator.Current
	    {
		    [ MethodImpl( MethodImplOptions.NoInlining ) ]
		    get { return Current; }
	    }
	    
	    #region Fields

	    private readonly Grid2 mGrid;
	    
	    private readonly int mFromCellColumn;
	    private readonly int mFromCellRow;
	    
	    private readonly int mToCellColumn;
	    private readonly int mToCellRow;

		private int mCurrentRow;
		private int mCurrentColumn;
	    
	    #endregion

	    [ MethodImpl( MethodImplOptions.NoInlining ) ]
	    public void Dispose()
	    {
		    
	    }

	    [ MethodImpl( MethodImplOptions.NoInlining ) ]
	    public bool MoveNext()
	    {
		    if ( mCurrentRow == mFromCellRow || mCurrentRow == mToCellRow )
		    {
			    if ( mCurrentColumn == mToCellColumn )
			    {
				    ++mCurrentRow;
				    mCurrentColumn = mFromCellColumn;
			    }
			    else
			    {
				    ++mCurrentColumn;
			    }
		    }
		    else
		    {
			    // The column inequality keeps a one-column rectangle from yielding the same cell
			    // twice per middle row; a 3x3 rectangle yields 3 + 2 + 3 = 8 cells.
			    if ( mCurrentColumn == mFromCellColumn && mFromCellColumn != mToCellColumn )
			    {
				    mCurrentColumn = mToCellColumn;
			    }
			    else
			    {
				    ++mCurrentRow;
				    mCurrentColumn = mFromCellColumn;
			    }
		    }

		    // Leaving the last row pushes the row index past mToCellRow, which ends the walk.
		    return mCurrentRow <= mToCellRow;
	    }

	    [ MethodImpl( MethodImplOptions.NoInlining ) ]
	    public void Reset()
	    {
		    mCurrentRow = mFromCellRow;
		    mCurrentColumn = mFromCellColumn - 1;
	    }
    }
}
