/*
 * Wraps an array that holds one value per member of an enum and indexes it by enum value, checking
 * on every access that the array length equals the number of enum names. Because it is a struct
 * holding a readonly array reference, copies share the same array, so a write through one copy is
 * visible through all of them.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Text;

namespace Carbon.Core
{
	public struct EnumeratedArray< TEnum, TValue > : ICollection
		where TEnum : struct, IComparable, IFormattable, IConvertible
	{
		public readonly TValue[] mValues;
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public EnumeratedArray( TValue[] array )
		{
			mValues = array;
			
			Validate();
		}

		public TValue this[ TEnum key ]
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				Validate();
				// Convert.ToInt32 turns the key into its numeric value, so slot n belongs to the
				// member with value n; the members must run 0 to Count-1 for every key to land in
				// range.
				return mValues[Convert.ToInt32( key )];
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				Validate();
				mValues[Convert.ToInt32( key )] = value;  
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			Validate();

			Type enumType = typeof( TEnum );
			StringBuilder builder = new StringBuilder();

			int index = 0;
			foreach( var value in mValues )
			{
				string valueName = Enum.GetName( enumType, index );
				builder.Append( valueName + ":" + value + ", " );

				++index;
			}

			// For values {A:1, B:2} the loop builds "A:1, B:2, ", and the two trims remove the
			// trailing space and comma.
			return builder.ToString().Trim().TrimEnd(',');
		}



		public int Count
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				Validate();
				return mValues.Length;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CopyTo( Array array, int arrayIndex )
		{
			Validate();
			mValues.CopyTo( array, arrayIndex );
		}

		public bool IsSynchronized
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				Validate();
				return false;
			}
		}

		public object SyncRoot
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				Validate();
				return this;
			}
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerator GetEnumerator()
		{
			Validate();
			return mValues.GetEnumerator();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Validate()
		{
			// A default struct has a null array and passes this check, but the indexer and Count
			// then throw NullReferenceException.
			if( mValues != null )
			{
				int enumValueCount = Enum.GetNames( typeof(TEnum) ).Length;
				if( mValues.Length != enumValueCount )
				{
					throw new Exception( string.Format( "EnumeratedArray<{0}, {1}> must have a num values of at least {2} but is {3}",
						typeof(TEnum), typeof(TValue), enumValueCount, (mValues != null) ? mValues.Length.ToString() : "0" ) );
				}
			}
		}
	}
}
