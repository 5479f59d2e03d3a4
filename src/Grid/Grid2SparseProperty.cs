/*
 * Stores one value of T per grid cell sparsely: a dictionary holds only cells whose value differs
 * from DefaultValue, and reads of any other cell return DefaultValue. Writes keep that invariant
 * by removing a cell's entry when it is set back to the default, so the entry count, the key
 * iteration and the enumerator all cover just the non-default cells.
 */
using System;
using System.Collections.Generic;
using Carbon.Core.Collections.Extensions;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace Carbon.Core.Grid
{
	public class Grid2SparseProperty< T > : IGrid2Property< T >
	{
		public readonly T DefaultValue;
		/// <summary>
		/// Keyed by cell; through SetValueForCell it never holds a value equal to DefaultValue.
		/// </summary>
		private Dictionary< GridCellID, T > mValueMap;
		private IEqualityComparer<T> mEqualityComparer;

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public Grid2SparseProperty( T defaultValue )
		{
			DefaultValue = defaultValue;
			mValueMap = new Dictionary< GridCellID, T >();
			mEqualityComparer = EqualityComparer< T >.Default;
		}
		
		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		[ Conditional( "DEBUG" ) ]
		private void AssertCompareWillNotBox()
		{
			Debug.Assert( mEqualityComparer.Equals( default( T ), default( T ) ) );
		}
		
		public DictionaryExtensions.KeyIterator< GridCellID, T > AffectedCells
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get { return mValueMap.Keys(); }
		}

		public T this[ GridCellID cellID ]
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get { return GetValueForCell( cellID ); }
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			set { SetValueForCell( cellID, value ); }
		}

		public int SpecializedCellCount
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get { return mValueMap.Count; }
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public T GetValueForCell( GridCellID cellID )
		{
			T value;
			if ( mValueMap.TryGetValue( cellID, out value ) )
			{
				return value;
			}

			return DefaultValue;
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void SetValueForCell( GridCellID cellID, T value )
		{
			AssertCompareWillNotBox();
			// Setting the default erases the entry instead of storing it, so writing DefaultValue
			// to a cell that held a non-default value drops SpecializedCellCount by one.
			if ( mEqualityComparer.Equals( DefaultValue, value ) )
			{
				mValueMap.Remove( cellID );
				return;
			}
			
			mValueMap[ cellID ] = value;
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void SetAllToDefault()
		{
			mValueMap.Clear();
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public Dictionary< GridCellID, T >.Enumerator GetEnumerator()
		{
			return mValueMap.GetEnumerator();
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void CopyContentsFrom( Grid2SparseProperty< T > other )
		{
			// Entries are copied exactly as other stores them, without comparing them to this
			// instance's DefaultValue; this instance keeps its own default.
			mValueMap.Clear();

			foreach ( KeyValuePair< GridCellID, T > kvp in other.mValueMap )
			{
				mValueMap.Add( kvp.Key, kvp.Value );
			}
		}
	}
}
