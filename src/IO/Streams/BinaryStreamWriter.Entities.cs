/*
 * The Entity<T> writes of BinaryStreamWriter, kept apart until the entity handle is built.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Carbon.Core.Collections;
using Carbon.Core.Entities;

namespace Carbon.Core.IO.Streams
{
	public partial class BinaryStreamWriter
	{
		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		public void WriteEntity< TSystem >( Entity< TSystem > value )
			where TSystem : EntityType
		{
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
	}
}
