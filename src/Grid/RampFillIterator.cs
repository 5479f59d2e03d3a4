/*
 * Walks the cells of a ramp cellCountForward rows deep and cellCountRight columns wide from an
 * anchor cell, steering by three unit steps picked from the descending direction. Each MoveNext
 * sets Current and asks GetCurrentContourType whether that cell is on the top, a side, the bottom
 * or the interior of the ramp. The answer chooses the next step, and path-blocking flags are
 * toggled for the step direction and for the contour sides. A primary row index and a column index
 * track progress and select which branch of MoveNext runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;

namespace Carbon.Core.Grid
{
	/// <summary>
	/// RampFillIterator walks the cells of a ramp placed on a grid. Input is the ramp's starting
	/// cell and its descending direction, plus the number of cells forward and to the right, which
	/// determine the ramp's shape (e.g. 1x1, 3x3, 4x2, etc.)
	/// </summary>
	public struct RampFillIterator : IEnumerator< GridCellID >
	{
		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public RampFillIterator( Grid2 grid, GridCellID anchorCell, GridCellNeighbour gridDescendingDirection, int cellCountForward, int cellCountRight )
		{
			mGrid = grid;
			mIsDiagonal = gridDescendingDirection.IsDiagonalDirection();
			
			mGridDescendingDirection = gridDescendingDirection;
			mAnchorTop = anchorCell;
			
			switch ( mGridDescendingDirection )
			{
				// Diagonal directions reuse a cardinal table: SOUTHEAST and SOUTHWEST take SOUTH's
				// steps, NORTHWEST and NORTHEAST take NORTH's, and GetDiagonalRotationIndex later
				// offsets the north pair; any value outside these eight throws ArgumentException.
				case GridCellNeighbour.SOUTH:		mColumnDxy = IntVector2.Up;		mDownRampDxy = IntVector2.Left;		mSecondaryRowDxy = IntVector2.Right;	break;
				case GridCellNeighbour.EAST:		mColumnDxy = IntVector2.Left;	mDownRampDxy = IntVector2.Down;		mSecondaryRowDxy = IntVector2.Up;		break;
				case GridCellNeighbour.WEST:		mColumnDxy = IntVector2.Right;	mDownRampDxy = IntVector2.Up;		mSecondaryRowDxy = IntVector2.Down;		break;
				case GridCellNeighbour.NORTH:		mColumnDxy = IntVector2.Down;	mDownRampDxy = IntVector2.Right;	mSecondaryRowDxy = IntVector2.Left;		break;
				case GridCellNeighbour.SOUTHEAST:	mColumnDxy = IntVector2.Up;		mDownRampDxy = IntVector2.Left;		mSecondaryRowDxy = IntVector2.Right;	break;
				case GridCellNeighbour.SOUTHWEST:	mColumnDxy = IntVector2.Up;		mDownRampDxy = IntVector2.Left;		mSecondaryRowDxy = IntVector2.Right;	break;
				case GridCellNeighbour.NORTHWEST:	mColumnDxy = IntVector2.Down;	mDownRampDxy = IntVector2.Right;	mSecondaryRowDxy = IntVector2.Left;		break;
				case GridCellNeighbour.NORTHEAST:	mColumnDxy = IntVector2.Down;	mDownRampDxy = IntVector2.Right;	mSecondaryRowDxy = IntVector2.Left;		break;
				
				default:
					throw new ArgumentException();
			}
		
			mCellWalkCount = cellCountForward;
			mPrimaryRowCellCount = cellCountRight;
			// Forward 3 and right 3 give a secondary count of (3 - 1) * 2 = 4 and a dual-row count
			// of 2 * 3 = 6.
			mSecondaryRowCellCount = ( cellCountForward - 1 ) * 2;
			mFullDualRowCellCount = 2 * cellCountRight;

			mPrimaryRowIndex = 0;
			mColumnIndex = 0;

			mWalkCell = mAnchorTop;

			Current = default( GridCellID );
			CurrentPathBlocking = default( BoolArray32 );
		}

		public GridCellID Current
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get; [ MethodImpl( MethodImplOptions.NoInlining ) ]
			private set;
		}

		object IEnumerator.Current
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get { return Current; }
		}

		public BoolArray32 CurrentPathBlocking
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get;
		}

		private Grid2 mGrid;
		private bool mIsDiagonal;
		private GridCellID mAnchorTop ;
		
		private int mCellWalkCount;
		private int mPrimaryRowCellCount;
		private int mSecondaryRowCellCount;
		private int mFullDualRowCellCount;

		private IntVector2 mColumnDxy;
		private IntVector2 mDownRampDxy;
		private IntVector2 mSecondaryRowDxy;

		private int mPrimaryRowIndex;
		private int mColumnIndex;
		
		private GridCellNeighbour mGridDescendingDirection;
		private GridCellID mWalkCell;
		
		/// <summary>
		/// Returns 1 only for NORTHWEST and NORTHEAST, else 0; callers add it to direction indices,
		/// or shift it left by one to rotate by two steps.
		/// </summary>
		[ MethodImpl( MethodImplOptions.NoInlining ) ] private int GetDiagonalRotationIndex()
		{
			if ( mGridDescendingDirection == GridCellNeighbour.NORTHWEST || mGridDescendingDirection == GridCellNeighbour.NORTHEAST
				|| mGridDescendingDirection == GridCellNeighbour.NORTHWEST || mGridDescendingDirection == GridCellNeighbour.NORTHEAST )
			{
				return 1;
			}
			return 0;
		}
		
		/// <summary>
		/// Gets the type of contour of the current ramp cell and toggles the path blocking
		/// flags on the sides that the contour exposes.
		/// </summary>
		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		private RampPieceContourType GetCurrentContourType()
		{
			var diagIndex = GetDiagonalRotationIndex();
			
			var columnDirectedTop = mDownRampDxy.IntVecToDirectionAsIndex() + diagIndex;

			var pathIsBlocking = CurrentPathBlocking;
			
			// Folds a direction index into the cardinal range: the index grows by the sign of its
			// WeylMod by 2, then wraps by WeylMod over COUNT_CARDINAL_ONLY; the same fold recurs
			// in the branches below.
			columnDirectedTop = ( columnDirectedTop + ( columnDirectedTop.WeylMod( 2 ).Sgn() ) ).WeylMod( ( int )GridCellNeighbour.COUNT_CARDINAL_ONLY );

			// Each call toggles this flag through pathIsBlocking before any contour test,
			// whichever type is returned.
			pathIsBlocking.Indexer[ ( int )( mGridDescendingDirection.RightOf().RightOf().RotateAnticlockwise( -( int )mGridDescendingDirection ) ).RotateClockwise( diagIndex << 1 ) ] = !pathIsBlocking.Indexer[ ( int )( mGridDescendingDirection.RightOf().RightOf().RotateAnticlockwise( -( int )mGridDescendingDirection ) ).RotateClockwise( diagIndex << 1 ) ];

			if ( mIsDiagonal )
			{
				pathIsBlocking.Indexer[ 7 - ( ( int )mGridDescendingDirection.RightDiagonalOf() ).RotateClockwise( diagIndex << 1 ) ] = !pathIsBlocking.Indexer[ 7 - ( ( int )mGridDescendingDirection.RightDiagonalOf() ).RotateClockwise( diagIndex << 1 ) ];
			}

			// Test order matters: a one-row ramp is all Top, and the far corner counts as Top
			// before RightSide or Bottom can claim it. For 3x3, column 2 on row 2 is Top, column 2
			// on row 1 is RightSide, columns 0 and 1 on row 2 are Bottom, column 0 on row 1 is
			// LeftSide and column 1 on row 1 is Interior.
			if ( mCellWalkCount == 1 )
			{
				return RampPieceContourType.Top;
			}
			
			if ( mColumnIndex == mPrimaryRowCellCount - 1
				&& mPrimaryRowIndex == mCellWalkCount - 1 )
			{
				columnDirectedTop = ( columnDirectedTop + 3 ).WeylMod( ( int )GridCellNeighbour.COUNT_CARDINAL_ONLY );
				var columnDirectedTopEnum = ( GridCellNeighbour ) columnDirectedTop;
				pathIsBlocking.Indexer[ ( int )columnDirectedTopEnum ] = !pathIsBlocking.Indexer[ ( int )columnDirectedTopEnum ];

				return RampPieceContourType.Top;
			}

			if ( mColumnIndex == mPrimaryRowCellCount - 1 )
			{
				var columnDirection = mColumnDxy.IntVecToDirectionAsIndex() + diagIndex;
				
				var cardinalIndex = ( columnDirection + ( columnDirection.WeylMod( 2 ).Sgn() ) ).WeylMod( ( int )GridCellNeighbour.COUNT_CARDINAL_ONLY );
				
				var sideNeighbour = ( GridCellNeighbour ) cardinalIndex;

				pathIsBlocking.Indexer[ ( int )sideNeighbour ] = !pathIsBlocking.Indexer[ ( int )sideNeighbour ];

				return RampPieceContourType.RightSide;
			}
			
			if ( mPrimaryRowIndex == mCellWalkCount - 1 )
			{
				var direction = mSecondaryRowDxy.IntVecToDirectionAsIndex() + diagIndex;
				var cardinalIndex = ( direction + ( direction.WeylMod( 2 ).Sgn() ) ).WeylMod( ( int )GridCellNeighbour.COUNT_CARDINAL_ONLY );
				var sideNeighbour = ( GridCellNeighbour ) cardinalIndex;

				pathIsBlocking.Indexer[ ( int )sideNeighbour ] = !pathIsBlocking.Indexer[ ( int )sideNeighbour ];
				
				return RampPieceContourType.Bottom;
			}

			if ( mColumnIndex == 0 )
			{
				var direction = mColumnDxy.RightOf().IntVecToDirectionAsIndex() + diagIndex;
				var cardinalIndex = ( direction + ( direction.WeylMod( 2 ).Sgn() ) ).WeylMod( ( int )GridCellNeighbour.COUNT_CARDINAL_ONLY );
				var sideNeighbour = ( GridCellNeighbour ) cardinalIndex;

				pathIsBlocking.Indexer[ ( int )sideNeighbour ] = !pathIsBlocking.Indexer[ ( int )sideNeighbour ];

				return RampPieceContourType.LeftSide;
			}

			return RampPieceContourType.Interior;
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void Dispose()
		{
			
		}
		
		private enum RampPieceContourType
		{
			Top = 0,
			RightSide = 1,
			Bottom = 2,
			LeftSide = 3,
			/// <summary>
			/// Interior is -1 so it stays apart from the four boundary values 0 to 3.
			/// </summary>
			Interior = -1
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void Reset()
		{
			// Clears the blocking flags and returns to the anchor, but Current keeps its value
			// until the next MoveNext.
			CurrentPathBlocking.Indexer.SetFalse();
			mPrimaryRowIndex = 0;
			mColumnIndex = 0;
			mWalkCell = mAnchorTop;

		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public bool MoveNext()
		{
			// Top-row phase: each call yields the walk cell. It then steps along the row while the
			// cell is a LeftSide piece; otherwise it steps down the ramp and leaves this phase.
			// Either way the flag for the step's direction index is toggled.
			if ( mPrimaryRowIndex == 0 ) // is top row
			{
				Current = mWalkCell;
				var ctype = GetCurrentContourType();

				if ( ctype == RampPieceContourType.LeftSide )
				{
					mWalkCell = mWalkCell.TranslateBy( mColumnDxy );
					var isBlocked = CurrentPathBlocking.Indexer[ mColumnDxy.IntVecToDirectionAsIndex() + GetDiagonalRotationIndex() ];
					CurrentPathBlocking.Indexer[ mColumnDxy.IntVecToDirectionAsIndex() + GetDiagonalRotationIndex() ] = !isBlocked;

					++mColumnIndex;
				}
				else
				{
					mWalkCell = mWalkCell.TranslateBy( mDownRampDxy );
					var isBlocked = CurrentPathBlocking.Indexer[ mDownRampDxy.IntVecToDirectionAsIndex() + GetDiagonalRotationIndex() ];
					CurrentPathBlocking.Indexer[ mDownRampDxy.IntVecToDirectionAsIndex() + GetDiagonalRotationIndex() ] = !isBlocked;

					++mPrimaryRowIndex;
				}

				return true;
			}
			
			// this block happens when we're off the top rows
			if ( mColumnIndex > 0
				&& mColumnIndex < mPrimaryRowCellCount - 1
				&& mPrimaryRowIndex < mCellWalkCount - 1 )
			{
				// Recomputes the cell from the anchor, not from the last cell: odd rows shift one
				// secondary step, and each pair of rows adds a down step and a column step.
				// Primary row 3 at column 1 gives anchor + 1 secondary + 2 column + 1 down + 1
				// column.
				mWalkCell = mAnchorTop.TranslateBy( ( IntVector2 )mSecondaryRowDxy * ( mPrimaryRowIndex & 0b1 ) )
					.TranslateBy( ( IntVector2 )mColumnDxy * ( ( mPrimaryRowIndex + 1 ) >> 1 ) ) // find cells going diagonally, skipping in even vs odd cells in row
					.TranslateBy( ( IntVector2 )mDownRampDxy * ( mPrimaryRowIndex >> 1 ) )
					.TranslateBy( ( IntVector2 )mColumnDxy * mColumnIndex );
				
				Current = mWalkCell;
				var ctype = GetCurrentContourType();

				++mColumnIndex;
				return true;
			}

			if ( mPrimaryRowIndex == mCellWalkCount - 1 )
			{
				// Last-row phase: each call steps down once, then walks along the row and returns
				// after the first cell whose column index is still inside the row. A cardinal ramp
				// reports false once the index reaches cellCountRight, while a diagonal ramp also
				// reports that cell.
				mWalkCell = mWalkCell.TranslateBy( mDownRampDxy );
				var isBlocked = CurrentPathBlocking.Indexer[ mDownRampDxy.IntVecToDirectionAsIndex() + GetDiagonalRotationIndex() ];
				CurrentPathBlocking.Indexer[ mDownRampDxy.IntVecToDirectionAsIndex() + GetDiagonalRotationIndex() ] = !isBlocked;

				while ( mColumnIndex < mPrimaryRowCellCount )
				{
					Current = mWalkCell;
					mWalkCell = mWalkCell.TranslateBy( mColumnDxy );
					++mColumnIndex;

					GetCurrentContourType();

					if ( ( mIsDiagonal && mColumnIndex <= mPrimaryRowCellCount ) || mColumnIndex < mPrimaryRowCellCount )
					{
						return true;
					}
				}

				return false;
			}

			if ( mColumnIndex == mPrimaryRowCellCount - 1 )
			{
				// Jumps across the row by cellCountRight - 1 secondary steps and down by primary
				// row - 2 steps, or none on row 1; on row 4 of a 3-wide ramp that is 2 secondary
				// and 2 down steps.
				mWalkCell = mWalkCell.TranslateBy( ( IntVector2 )mSecondaryRowDxy * ( mPrimaryRowCellCount - 1 ) ).TranslateBy( mDownRampDxy * ( mPrimaryRowIndex==1?0:( mPrimaryRowIndex - 2 ) ) );
				
				Current = mWalkCell;
				var ctype = GetCurrentContourType();
				
				// A RightSide cell continues diagonally, to the right of the down step, and
				// toggles that diagonal's flag; any other type steps straight down. Both cases
				// start the next primary row at column 1.
				if ( ctype == RampPieceContourType.RightSide )
				{
					var downRight = mDownRampDxy.RightOf();
					var index = downRight.IntVecToDirectionAsIndex() + GetDiagonalRotationIndex();

					mWalkCell = mWalkCell.TranslateBy( downRight );
					var isBlocked = CurrentPathBlocking.Indexer[ index ];
					CurrentPathBlocking.Indexer[ index ] = !isBlocked;
				}
				else
				{
					mWalkCell = mWalkCell.TranslateBy( mDownRampDxy );
					
					var isBlocked = CurrentPathBlocking.Indexer[ mDownRampDxy.IntVecToDirectionAsIndex() + GetDiagonalRotationIndex() ];
					CurrentPathBlocking.Indexer[ (mDownRampDxy.IntVecToDirectionAsIndex() + GetDiagonalRotationIndex()) ] = !isBlocked;
				}

				++mPrimaryRowIndex;
				mColumnIndex = 1;

				return true;
			}

			if ( mColumnIndex > 0
				&& mColumnIndex < mPrimaryRowCellCount - 1 )
			{
				// On row 2 this is one secondary step and one down step from the current walk
				// cell.
				mWalkCell = mWalkCell.TranslateBy( mSecondaryRowDxy ).TranslateBy( mDownRampDxy * ( mPrimaryRowIndex - 1 ) ); // translate our first column's cells away from below
				
				Current = mWalkCell;
				var ctype = GetCurrentContourType();

				// A boundary cell ends the interior walk: the walk cell jumps
				// mSecondaryRowCellCount - 1 secondary steps, 3 for a three-row ramp, and the rest
				// of the row is walked as in the last-row phase.
				if ( ctype != RampPieceContourType.Interior )
				{
					// This node is not an interior node, so this row walk ends here.
					mWalkCell = mWalkCell.TranslateBy( mSecondaryRowDxy * ( mSecondaryRowCellCount - 1 ) );

					for ( var i = 0; i < mPrimaryRowCellCount; ++i )
					{
						Current = mWalkCell;
						mWalkCell = mWalkCell.TranslateBy( mColumnDxy );
						++mColumnIndex;
					
						ctype = GetCurrentContourType();

						if ( ( mIsDiagonal && mColumnIndex <= mPrimaryRowCellCount ) || mColumnIndex < mPrimaryRowCellCount )
						{
							return true;
						}
					}

					// When the row runs out, the indices are parked on the row past the last, at
					// column 0. Later calls then skip every branch except the one for column
					// cellCountRight - 1, which only a one-column ramp reaches.
					mPrimaryRowIndex = ( int )mCellWalkCount;
					mColumnIndex = 0;
					
					return false;
				}

				++mColumnIndex;
				
				return true;
			}

			// Any index pair that no branch accepts ends the walk.
			return false;
		}
	}
}
