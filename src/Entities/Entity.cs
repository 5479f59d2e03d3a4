/*
 * Handle of one entity of kind TEntity: the index of its slot in EntitySystem<TEntity>.Instance
 * and the slot's generation when the entity was created, so a handle kept past DestroyEntity no
 * longer matches its reused slot. Reference (also EntityID) packs both in an int, generation in the
 * high 16 bits, and an int converts back to a handle; the default handle is never valid.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Entities
{
	public struct Entity<TEntity> : IEquatable<Entity<TEntity>>
							where TEntity : EntityType
	{
		private const int kIndexBits = 16;
		private const int kIndexMask = 0xFFFF;

		public int	  Index;
		public ushort Generation;

		public EntitySystem<TEntity>.Slot SlotData
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return EntitySystem<TEntity>.Instance.Slots[Index]; }
		}

		public int Reference
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return ( Generation << kIndexBits ) | Index; }
		}

		public int EntityID
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return Reference; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static implicit operator Entity<TEntity>( int reference )
		{
			return new Entity<TEntity> { Index = reference & kIndexMask, Generation = (ushort)( reference >> kIndexBits ) };
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equals( Entity<TEntity> other )
		{
			return Index == other.Index && Generation == other.Generation;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Equals( object obj )
		{
			return obj is Entity<TEntity> && Equals( (Entity<TEntity>)obj );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int GetHashCode()
		{
			return Reference;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator == ( Entity<TEntity> e1, Entity<TEntity> e2 )
		{
			return e1.Equals( e2 );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator != ( Entity<TEntity> e1, Entity<TEntity> e2 )
		{
			return !e1.Equals( e2 );
		}
	}
}
