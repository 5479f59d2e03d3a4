/*
 * Typed handle for a component index within an entity type's 128-bit flag sets; the TComponent
 * parameter keeps IDs of different component types from comparing equal, and the index drives
 * EntityQuery masks and log text. None is the default value.
 */
using Carbon.Core.Collections;
using System.Runtime.CompilerServices;
using System;

namespace Carbon.Core.Entities
{
	public struct ComponentID<TEntity, TComponent> : IEquatable<ComponentID<TEntity, TComponent>>
														where TEntity : EntityType
														where TComponent : class
	{
		public static readonly ComponentID<TEntity, TComponent> None;
		internal readonly short								   ComponentIndex;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static ComponentID()
		{
			//
			// Initialize
			//

			None = default(ComponentID<TEntity, TComponent>);
		}

		/// <summary>
		/// The int is cast to short without a check, so an index above 32767 wraps, e.g. 40000
		/// becomes -25536.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal ComponentID( int componentIndex )
		{
			//
			// Initialize
			//

			ComponentIndex = (short)componentIndex;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equals( ComponentID<TEntity, TComponent> other )
		{
			return this.ComponentIndex == other.ComponentIndex;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equals<TOtherComponent>( ComponentID<TEntity, TOtherComponent> other )
							where TOtherComponent : class
		{
			// Always false; when TOtherComponent is TComponent, C# picks the non-generic Equals
			// over this one, so normally only IDs of a different component type reach it.
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Equals( object obj )
		{
			return obj is ComponentID<TEntity, TComponent> && this.Equals( (ComponentID<TEntity, TComponent>)obj );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator == ( ComponentID<TEntity, TComponent> c1, ComponentID<TEntity, TComponent> c2 )
		{
			return c1.Equals( c2 );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator != ( ComponentID<TEntity, TComponent> c1, ComponentID<TEntity, TComponent> c2 )
		{
			return !c1.Equals( c2 );
		}

		/// <summary>
		/// Depends only on ComponentIndex, so IDs that Equals treats as equal get the same hash.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int GetHashCode()
		{
			//
			// Combine hash results with OR
			//

			return 	( ~this.ComponentIndex & 0x0A6 ) |
							( ( this.ComponentIndex & 0x151 ) << 8 ) |
							( ( this.ComponentIndex >> 4 ) & 0x07 );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return "#" + ComponentIndex + " " + typeof(TComponent).Name;
		}
	}
}
