/*
 * Serializes values into a binary layout through an IBinaryPrimitiveWriter chosen at construction.
 * One implementation writes through a BinaryWriter to a stream and the other only counts bytes;
 * both keep a running Checksum of every primitive passed to them. Each public Write method
 * prefixes a one-byte PrimitiveTypes tag when type safety is on, then hands the value to the
 * primitive writer. Strings, arrays, entities, fixed-point numbers and vectors are built from
 * these primitives. SeekToStart and Truncate reset the checksum, so it covers only what was
 * written since construction or the last reset.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.IO.Streams
{
	public class BinaryStreamWriter
	{
		private const int kCharBufferSize = 32768;

		/// <summary>
		/// Type tags stay off unless a caller turns them on through IsTypeSafe or a
		/// TypeSafetyToggle.
		/// </summary>
		internal const bool kDefaultTypeSafe = false;

		/// <summary>
		/// Written as the length of a null string, so readers can tell null (-1) from empty (0).
		/// </summary>
		public const int kNullValueIndicator = -1;

		/// <summary>
		/// Tag byte written before each value in type-safe mode; no Write method here emits
		/// Type_Invalid.
		/// </summary>
		internal enum PrimitiveTypes
		{
			Type_Invalid = 0,

			Type_u16 = 1,
			Type_u32 = 2,
			Type_u64 = 3,

			Type_s16 = 4,
			Type_s32 = 5,
			Type_s64 = 6,

			Type_spfp = 7,
			Type_dpfp = 8,

			Type_bool = 9,

			Type_byte = 10,
			Type_nbyte = 11
		}

	    /// <summary>
	    /// Scoped switch for IsTypeSafe, meant for a using block: the constructor saves the current
	    /// state and sets the new one, and Dispose puts the saved state back, so nested toggles
	    /// unwind in reverse order.
	    /// </summary>
	    public struct TypeSafetyToggle : IDisposable
	    {
		    private BinaryStreamWriter mWriter;
		    private bool mRestoreState;

		    [ MethodImpl( MethodImplOptions.NoInlining ) ]
		    public TypeSafetyToggle( BinaryStreamWriter writer, bool newState )
		    {
				mWriter = writer;
				mRestoreState = writer.IsTypeSafe;
				mWriter.IsTypeSafe = newState;
		    }

		    [ MethodImpl( MethodImplOptions.NoInlining ) ]
		    public void Dispose()
		    {
				mWriter.IsTypeSafe = mRestoreState;
		    }
	    }

		private IBinaryPrimitiveWriter mPrimitiveWriter;
		private bool mTypeSafe;
		private byte[] mCharByteScratchpad;

		/// <summary>
		/// Writes to the stream.
		/// </summary>
		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public BinaryStreamWriter( Stream stream )
		{
			mPrimitiveWriter = new BinaryPrimitiveWriter( stream );
			mTypeSafe = kDefaultTypeSafe;
		}

		/// <summary>
		/// Meter mode: counts the bytes and the checksum of what would be written, and writes nothing.
		/// </summary>
		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public BinaryStreamWriter()
		{
			mPrimitiveWriter = new BinaryPrimitiveMeter();
			mTypeSafe = kDefaultTypeSafe;
		}

		#region Accessors

		public bool IsTypeSafe
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get
			{
				return mTypeSafe;
			}
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			set
			{
				mTypeSafe = value;
			}
		}

		/// <summary>
		/// Length is the largest extent reached and DataLength the current write offset; writing 12
		/// bytes, seeking to start and writing 4 leaves Length at 12 and DataLength at 4.
		/// </summary>
		public int Length
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get
			{
				return mPrimitiveWriter.Length;
			}
		}

		public int DataLength
		{
			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			get
			{
				return mPrimitiveWriter.DataLength;
			}
		}

		#endregion // Accessors

		#region Implementation

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		private void WriteNextType( PrimitiveTypes type )
		{
			mPrimitiveWriter.Write( ( byte ) type );
		}

		#endregion // Implementation

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void SeekToStart()
		{
			mPrimitiveWriter.SeekToStart();
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void Truncate()
		{
			mPrimitiveWriter.Truncate();
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public uint GetChecksum()
		{
			// The checksum includes tags and length prefixes, so type-safe and plain output of the
			// same values give different checksums.
			return mPrimitiveWriter.GetChecksum();
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteUInt16( UInt16 value )
		{
			// Every typed write below follows this pattern: the tag first when type-safe, then the
			// raw value, both counted in the checksum.
			if ( mTypeSafe )
			{
				WriteNextType( PrimitiveTypes.Type_u16 );
			}
			mPrimitiveWriter.Write( value );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteUInt32( UInt32 value )
		{
			if ( mTypeSafe )
			{
				WriteNextType( PrimitiveTypes.Type_u32 );
			}
			mPrimitiveWriter.Write( value );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteUInt64( UInt64 value )
		{
			if ( mTypeSafe )
			{
				WriteNextType( PrimitiveTypes.Type_u64 );
			}
			mPrimitiveWriter.Write( value );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteInt16( Int16 value )
		{
			if ( mTypeSafe )
			{
				WriteNextType( PrimitiveTypes.Type_s16 );
			}
			mPrimitiveWriter.Write( value );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteInt32( Int32 value )
		{
			if ( mTypeSafe )
			{
				WriteNextType( PrimitiveTypes.Type_s32 );
			}
			mPrimitiveWriter.Write( value );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteInt64( Int64 value )
		{
			if ( mTypeSafe )
			{
				WriteNextType( PrimitiveTypes.Type_s64 );
			}
			mPrimitiveWriter.Write( value );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteSingle( Single value )
		{
			if ( mTypeSafe )
			{
				WriteNextType( PrimitiveTypes.Type_spfp );
			}
			mPrimitiveWriter.Write( value );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteDouble( Double value )
		{
			if ( mTypeSafe )
			{
				WriteNextType( PrimitiveTypes.Type_dpfp );
			}
			mPrimitiveWriter.Write( value );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteBoolean( bool value )
		{
			if ( mTypeSafe )
			{
				WriteNextType( PrimitiveTypes.Type_bool );
			}
			mPrimitiveWriter.Write( value );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteByte( byte value )
		{
			if ( mTypeSafe )
			{
				WriteNextType( PrimitiveTypes.Type_byte );
			}
			mPrimitiveWriter.Write( value );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteBytes( byte[] bytes, int numBytes )
		{
			WriteBytes( bytes, 0, numBytes );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteBytes( byte[] bytes, int offset, int numBytes )
		{
			// In type-safe mode the block gets a tag plus a length from WriteInt32, which adds its
			// own s32 tag, so 3 bytes take 1 + 1 + 4 + 3 = 9 bytes. Without type safety no length
			// is written, and the caller must record it.
			if ( mTypeSafe )
			{
				WriteNextType( PrimitiveTypes.Type_nbyte );
				WriteInt32( numBytes );
			}
			mPrimitiveWriter.Write( bytes, offset, numBytes );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteBlob( byte[] bytes )
		{
			if ( mTypeSafe )
			{
				WriteNextType( PrimitiveTypes.Type_nbyte );
				WriteInt32( bytes.Length );
			}
			mPrimitiveWriter.Write( bytes, 0, bytes.Length );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteFixed64( Real value )
		{
			// Writes the raw 64-bit representation, so the fixed-point value round-trips exactly.
			WriteInt64( value.RawValue );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteString( string value )
		{
			if ( value == null )
			{
				WriteInt32( kNullValueIndicator );
			}
			else
			{
				// The length counts UTF-8 bytes, not characters, and in type-safe mode it appears
				// twice, once here and once inside WriteBytes: "ab" takes 6 bytes plain and 13
				// type-safe.
				var bytes = Encoding.UTF8.GetBytes( value );
				WriteInt32( bytes.Length );
				WriteBytes( bytes, bytes.Length );
			}
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteStringArray( string[] values )
		{
			// Writes the count, then each element through WriteString, so null elements keep their
			// -1 marker; the array itself must not be null.
			WriteInt32( values.Length );

			for( int i = 0; i < values.Length; ++i )
			{
				WriteString( values[i] );
			}
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteInt32Array( int[] values )
		{
			// With type safety each element carries its own s32 tag, so 2 ints take 5 + 2 * 5 = 15
			// bytes.
			WriteInt32( values.Length );
			for ( int i = 0; i < values.Length; ++i )
			{
				WriteInt32( values[i] );
			}
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteGuid( Guid guid )
		{
			// Guid.ToByteArray gives 16 bytes, and without type safety no length precedes them, so
			// a reader must take exactly 16.
			WriteBlob( guid.ToByteArray() );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteChecksum( Checksum value )
		{
			WriteUInt32( value.Value );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteEntity< TSystem >( Entity< TSystem > value )
			where TSystem : EntityType
		{
		    // Null is written as 0, so a reader cannot tell null from an entity whose EntityID
		    // casts to 0.
		    if ( value == null )
		    {
			    WriteUInt32( 0 );
		    }
		    else
		    {
				WriteUInt32( (uint)value.EntityID );
		    }
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteEntityArray< TSystem >( Entity< TSystem >[] values )
			where TSystem : EntityType
		{
			WriteInt32( values.Length );
			for ( int i = 0; i < values.Length; ++i )
			{
				WriteEntity( values[i] );
			}
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteEntityList< TSystem >( List< Entity< TSystem > > value )
			where TSystem : EntityType
		{
			WriteInt32( value.Count );
			for ( int i = 0; i < value.Count; ++i )
			{
				WriteEntity( value[i] );
			}
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteEntityCollection< TSystem >( Collection< Entity< TSystem > > value )
			where TSystem : EntityType
		{
			// The internal array is the backing store: only its first Count items are live.
			var array = value.InternalArray;
			WriteInt32( value.Count );

			for ( int i = 0; i < value.Count; ++i )
			{
				WriteEntity( array[i] );
			}
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteVector2r( Vector2 value )
		{
			// Components go out as raw 64-bit values in x, y order, each with its own tag in
			// type-safe mode.
			WriteInt64( value.x.RawValue );
			WriteInt64( value.y.RawValue );
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteVector3r( Vector3 value )
		{
			WriteInt64( value.x.RawValue );
			WriteInt64( value.y.RawValue );
			WriteInt64( value.z.RawValue );
		}

		#region IO Implementation

		/// <summary>
		/// Stream-backed primitive writer; each value is appended to the checksum before
		/// BinaryWriter writes it.
		/// </summary>
		private class BinaryPrimitiveWriter : IBinaryPrimitiveWriter
		{
			private readonly Stream mStream;

			private BinaryWriter mWriter;

			private Checksum mChecksum;

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public BinaryPrimitiveWriter( Stream stream )
			{
				mStream = stream;
				mWriter = new BinaryWriter( stream );
				mChecksum = new Checksum();
			}

			public int Length
			{
				[ MethodImpl( MethodImplOptions.NoInlining ) ]
				get
				{
					return ( int )mStream.Length;
				}
			}

			public int DataLength
			{
				[ MethodImpl( MethodImplOptions.NoInlining ) ]
				get
				{
					return ( int )mStream.Position;
				}
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void SeekToStart()
			{
				mChecksum = new Checksum();
				// Flushes before moving the stream, then wraps it in a fresh BinaryWriter; the old
				// writer is not disposed, since disposing a BinaryWriter closes its stream by
				// default.
				mWriter.Flush();
				mStream.Position = 0;
				mWriter = new BinaryWriter( mStream );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Truncate()
			{
				mChecksum = new Checksum();
				mWriter.Flush();
				// Empties the stream as well as resetting the checksum, unlike SeekToStart, which
				// keeps old bytes beyond the new position.
				mStream.SetLength( 0 );
				mWriter = new BinaryWriter( mStream );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public uint GetChecksum()
			{
				return mChecksum.Value;
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( UInt16 value )
			{
				mChecksum.Append( value );
				mWriter.Write( value );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( UInt32 value )
			{
				mChecksum.Append( value );
				mWriter.Write( value );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( UInt64 value )
			{
				mChecksum.Append( value );
				mWriter.Write( value );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( Int16 value )
			{
				mChecksum.Append( value );
				mWriter.Write( value );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( Int32 value )
			{
				mChecksum.Append( value );
				mWriter.Write( value );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( Int64 value )
			{
				mChecksum.Append( value );
				mWriter.Write( value );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( Single value )
			{
				mChecksum.Append( value );
				mWriter.Write( value );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( Double value )
			{
				mChecksum.Append( value );
				mWriter.Write( value );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( bool value )
			{
				mChecksum.Append( value );
				mWriter.Write( value );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( byte value )
			{
				mChecksum.Append( value );
				mWriter.Write( value );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( byte[] bytes, int offset, int numBytes )
			{
				// The range [offset, offset + numBytes) must lie inside bytes; the pinned-pointer
				// loop reads it for the checksum before BinaryWriter sees the call.
				unsafe
				{
					fixed ( byte* ptr = bytes )
					{
						byte* start = ptr + offset;
						byte* end = start + numBytes;

						while ( start < end )
						{
							mChecksum.Append( *start );
							++start;
						}
					}
				}

				mWriter.Write( bytes, offset, numBytes );
			}
		}

		/// <summary>
		/// Meter used by the parameterless constructor: it writes nothing but keeps the same
		/// checksum and byte counts as the stream writer, adding the sizes BinaryWriter uses (2, 4
		/// or 8 bytes per number, 1 per bool or byte).
		/// </summary>
		private class BinaryPrimitiveMeter : IBinaryPrimitiveWriter
		{
			private uint mAccumulator;
			private uint mHighWaterMark;

			private Checksum mChecksum = new Checksum();

			/// <summary>
			/// Every write goes through this setter, which raises mHighWaterMark whenever the
			/// offset passes it; that is how Length survives SeekToStart.
			/// </summary>
			private uint Accumulator
			{
				[ MethodImpl( MethodImplOptions.NoInlining ) ]
				get
				{
					return mAccumulator;
				}
				[ MethodImpl( MethodImplOptions.NoInlining ) ]
				set
				{
					mAccumulator = value;
					if ( value > mHighWaterMark )
					{
						mHighWaterMark = value;
					}
				}
			}

			public int Length
			{
				[ MethodImpl( MethodImplOptions.NoInlining ) ]
				get
				{
					return ( int )mHighWaterMark;
				}
			}

			public int DataLength
			{
				[ MethodImpl( MethodImplOptions.NoInlining ) ]
				get
				{
					return ( int )mAccumulator;
				}
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void SeekToStart()
			{
				// Rewinds only the offset; Truncate below also drops the high-water mark.
				mChecksum = new Checksum();
				mAccumulator = 0;
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Truncate()
			{
				mChecksum = new Checksum();
				mHighWaterMark = 0;
				mAccumulator = 0;
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public uint GetChecksum()
			{
				return mChecksum.Value;
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( UInt16 value )
			{
				mChecksum.Append( value );
				Accumulator += sizeof( UInt16 );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( UInt32 value )
			{
				mChecksum.Append( value );
				Accumulator += sizeof( UInt32 );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( UInt64 value )
			{
				mChecksum.Append( value );
				Accumulator += sizeof( UInt64 );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( Int16 value )
			{
				mChecksum.Append( value );
				Accumulator += sizeof( Int16 );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( Int32 value )
			{
				mChecksum.Append( value );
				Accumulator += sizeof( Int32 );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( Int64 value )
			{
				mChecksum.Append( value );
				Accumulator += sizeof( Int64 );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( Single value )
			{
				mChecksum.Append( value );
				Accumulator += sizeof( Single );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( Double value )
			{
				mChecksum.Append( value );
				Accumulator += sizeof( Double );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( bool value )
			{
				mChecksum.Append( value );
				Accumulator += sizeof( bool );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( byte value )
			{
				mChecksum.Append( value );
				Accumulator += sizeof( byte );
			}

			[ MethodImpl( MethodImplOptions.NoInlining ) ]
			public void Write( byte[] bytes, int offset, int numBytes )
			{
				unsafe
				{
					fixed ( byte* ptr = bytes )
					{
						byte* start = ptr + offset;
						byte* end = start + numBytes;

						while ( start < end )
						{
							mChecksum.Append( *start );
							++start;
						}
					}
				}

				// Adds numBytes after checksumming the same range, matching what the stream writer
				// would emit.
				Accumulator += ( uint )numBytes;
			}
		}

		/// <summary>
		/// Common surface of the stream writer and the meter, so BinaryStreamWriter behaves the
		/// same in both modes.
		/// </summary>
		private interface IBinaryPrimitiveWriter
		{
			int Length { get; }
			int DataLength { get; }

			void SeekToStart();
			void Truncate();

			uint GetChecksum();

			void Write( UInt16 value );
			void Write( UInt32 value );
			void Write( UInt64 value );

			void Write( Int16 value );
			void Write( Int32 value );
			void Write( Int64 value );

			void Write( Single value );
			void Write( Double value );

			void Write( bool value );

			void Write( byte[] bytes, int offset, int numBytes );
			void Write( byte value );
		}

		#endregion // IO Implementation
	}
}
