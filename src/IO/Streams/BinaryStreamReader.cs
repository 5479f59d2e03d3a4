/*
 * Reads back what BinaryStreamWriter wrote, for the values that the code reads. When type-safe,
 * each value's type tag is read first and must match the type asked for.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.IO.Streams
{
	public class BinaryStreamReader
	{
		private readonly BinaryReader mReader;
		/// <summary>
		/// Starts at the writer's default. A stream must be read with the setting it was written
		/// with, since tag bytes are only consumed while this is on.
		/// </summary>
		private bool mTypeSafe = BinaryStreamWriter.kDefaultTypeSafe;

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public BinaryStreamReader( Stream stream )
		{
			mReader = new BinaryReader( stream );
		}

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

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		private void ReadNextType( BinaryStreamWriter.PrimitiveTypes type )
		{
			// One tag byte is consumed even on a mismatch, so after the exception the stream
			// stands past that tag.
			var found = ( BinaryStreamWriter.PrimitiveTypes )mReader.ReadByte();
			if ( found != type )
			{
				throw new InvalidDataException( string.Format( "Expected a value of type {0} in the stream, found {1}.", type, found ) );
			}
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public Int64 ReadInt64()
		{
			if ( mTypeSafe )
			{
				ReadNextType( BinaryStreamWriter.PrimitiveTypes.Type_s64 );
			}
			return mReader.ReadInt64();
		}

		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public Vector2 ReadVector2r()
		{
			// Each coordinate is an Int64 holding the fixed-point raw value, read x then y, each
			// with its own tag when type-safe: 16 bytes per vector, or 18 with tags.
			var x = Real.FromRawValue( ReadInt64() );
			var y = Real.FromRawValue( ReadInt64() );
			return new Vector2( x, y );
		}
	}
}
