/*
 * Walks one entity's component flags and yields, for each set index i, the object at
 * components[startingOffset + i], so one flat array can hold many entities' components at fixed
 * offsets. As a struct, each copy advances on its own, and MoveNext must return true before
 * Current is read.
 */
using Carbon.Core.Collections;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Entities
{
	public struct ComponentIterator : IEnumerator<object>
	{
		private const int kMaxComponentFlagIndex = 127;

		private readonly BoolArray128 mComponentFlags;
		private readonly object[]	  mComponents;
		private readonly int		  mStartingOffset;
		/// <summary>
		/// Starts at -1 so the first MoveNext tests index 0; after MoveNext returns false it is
		/// 128.
		/// </summary>
		private		 int			  mComponentFlagIndex;

		public object Current
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Under DEBUG only, throws InvalidOperationException when the slot for the current
				// flagged index holds null.
				TestAndReportInvalidAccess();

				return mComponents[ mStartingOffset + mComponentFlagIndex ];
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ComponentIterator( BoolArray128 componentFlags, object[] components, int startingOffset )
		{
			//
			// Initialize
			//

			mComponentFlags		= componentFlags;
			mComponents			= components;
			mStartingOffset		= startingOffset;
			mComponentFlagIndex = -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool MoveNext()
		{
			//
			// Move next
			//

			while( ++mComponentFlagIndex <= kMaxComponentFlagIndex )
			{
			    //
				// Test if has component
				//

				if( mComponentFlags[ mComponentFlagIndex ] )
				{
					//
					// Success
					//

					return true;
				}
			}

			//
			// Failure
			//

			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Reset()
		{
			//
			// Zero component index
			//

			mComponentFlagIndex = -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void System.IDisposable.Dispose()
		{
			//
			// Nothing to dispose
			//
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("DEBUG")]
		private void TestAndReportInvalidAccess()
		{
			//
			// Test for invalid access
			//

			if( mComponents[mStartingOffset + mComponentFlagIndex] == null )
			{
				//
				// Report as error
				//

				throw new System.InvalidOperationException();
			}
		}
	}
}
