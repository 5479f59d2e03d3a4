/*
 * Enumerates the square ring of cells at column and row offset Radius around a center cell, as a
 * small state machine over a column/row position: the bottom row left to right, then the left and
 * right cell of each row in between, then the top row left to right. Current turns the position
 * into a cell ID through the grid, and positions are not clipped to the grid here.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Grid
{
	public struct GridRingEnumerator : IEnumerator< GridCellID >
	{
		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public GridRingEnumerator( Grid2 grid, GridCellID centerCell, int radius )
		{
			mGrid = grid;
			mIterationData = new GridCellIterator( grid, centerCell );

			mCenterColumn = grid.ColumnIndex( centerCell );
			mCenterRow = grid.RowIndex( centerCell );

			mState = -1;

			Radius = radius;
		}

		public Grid2 Grid
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get { return mGrid; }
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			private set { mGrid = value; }
		}

		public GridCellID CenterCell
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get { return mIterationData.InitialCell; }
		}

		public int Radius
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get; [ MethodImpl( MethodImplOptions.NoInlining ) ]
			private set;
		}
		
		public GridCellID Current
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get { return Grid.GetCellID( mIterationData ); }
		}
		
		object IEnumerator.Current
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get { return Current; }
		}

		private GridCellIterator mIterationData;

		private int mCenterColumn;
		private int mCenterRow;

		private Grid2 mGrid;

		/// <summary>
		/// -1 before the first MoveNext, 0 bottom row, 1 and 2 the left and right cell of a side
		/// row, 3 top row, 4 finished.
		/// </summary>
		private int mState;

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void Dispose()
		{
			
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public bool MoveNext()
		{
			switch ( mState )
			{
				case -1:
					// first cell of the bottom row
					mIterationData.position.x = mCenterColumn - Radius;
					mIterationData.position.y = mCenterRow - Radius;
					mState = 0;
					return true;

				case 0:
					// walking the bottom row
					if ( mIterationData.position.x < mCenterColumn + Radius )
					{
						++mIterationData.position.x;
						return true;
					}

					// Radius 0 ends after the single center cell; a negative Radius also yields
					// exactly one cell, at column and row center minus Radius.
					if ( Radius <= 0 )
					{
						mState = 4;
						return false;
					}

					++mIterationData.position.y;
					mIterationData.position.x = mCenterColumn - Radius;
					// With Radius 1 the only side row is the center row, so state 1 follows and
					// the ring has 3 + 2 + 3 = 8 cells.
					mState = ( mIterationData.position.y < mCenterRow + Radius ) ? 1 : 3;
					return true;

				case 1:
					// left cell of a side row, move to the right cell
					mIterationData.position.x = mCenterColumn + Radius;
					mState = 2;
					return true;

				case 2:
					// right cell of a side row, move to the next row
					++mIterationData.position.y;
					mIterationData.position.x = mCenterColumn - Radius;
					mState = ( mIterationData.position.y < mCenterRow + Radius ) ? 1 : 3;
					return true;

				case 3:
					// walking the top row
					if ( mIterationData.position.x < mCenterColumn + Radius )
					{
						++mIterationData.position.x;
						return true;
					}

					mState = 4;
					return false;

				default:
					return false;
			}
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void Reset()
		{
			// The first MoveNext after a reset overwrites the position, so only the state matters
			// for restarting.
			mIterationData.position = mIterationData.InitialCellVector;
			mState = -1;
		}
	}	
}
