/*
 * Hands out the lowest free index of a fixed range and takes indices back. Minimum and Maximum
 * bound the indices in use (Maximum is one past the highest; both are 0 when none is in use), and
 * the enumerator yields each index in use between them, lowest first.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Collections
{
	public sealed class IndexPool
	{
		private readonly bool[] mInUse;
		private int				mMinimum;
		private int				mMaximum;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IndexPool( int capacity )
		{
			mInUse = new bool[capacity];
		}

		public int Minimum
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return mMinimum; }
		}

		public int Maximum
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return mMaximum; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsAllocated( int index )
		{
			return mInUse[index];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Allocate()
		{
			int index = Array.IndexOf( mInUse, false );

			if( index < 0 )
			{
				throw new InvalidOperationException( "IndexPool is full (" + mInUse.Length + ")" );
			}

			mInUse[index] = true;
			mMinimum = mMinimum == mMaximum ? index : Math.Min( mMinimum, index );
			mMaximum = Math.Max( mMaximum, index + 1 );

			return index;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Free( int index )
		{
			mInUse[index] = false;

			while( mMinimum < mMaximum && !mInUse[mMinimum] )
			{
				mMinimum++;
			}

			while( mMaximum > mMinimum && !mInUse[mMaximum - 1] )
			{
				mMaximum--;
			}

			if( mMinimum == mMaximum )
			{
				mMinimum = mMaximum = 0;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Enumerator GetEnumerator()
		{
			return new Enumerator( this );
		}

		public struct Enumerator
		{
			private readonly IndexPool mPool;
			private int				   mIndex;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal Enumerator( IndexPool pool )
			{
				mPool  = pool;
				mIndex = pool.mMinimum - 1;
			}

			public int Index
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get { return mIndex; }
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MoveNext()
			{
				while( ++mIndex < mPool.mMaximum )
				{
					if( mPool.mInUse[mIndex] )
					{
						return true;
					}
				}

				return false;
			}
		}
	}
}
