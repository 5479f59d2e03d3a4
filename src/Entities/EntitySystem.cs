/*
 * Entities of one kind TEntity: a slot per entity (generation and 128-bit component flags), whose
 * indices SlotStates hands out, and the components of all entities in one object array,
 * kMaxComponentCount entries per entity starting at Index * kMaxComponentCount. The constructor
 * makes the system Instance, which Entity<TEntity> handles and EntityExtensions reach, and opens
 * the entity log; Shutdown closes it. Component index 0 is not handed out, as ComponentID.None has
 * it.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Threading;

namespace Carbon.Core.Entities
{
	public sealed class EntitySystem<TEntity>
							where TEntity : EntityType
	{
		internal const int kMaxComponentCount = 128;

		public struct Slot
		{
			public ushort		Generation;
			public BoolArray128 ComponentFlags;
		}

		public static EntitySystem<TEntity> Instance { get; private set; }

		internal readonly IndexPool		 SlotStates;
		internal readonly Slot[]		 Slots;
		internal readonly object[]		 Components;
		internal readonly ThreadAffinity Affinity;
		private int						 mComponentTypeCount;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EntitySystem( int capacity )
		{
			SlotStates			= new IndexPool( capacity );
			Slots				= new Slot[capacity];
			Components			= new object[capacity * kMaxComponentCount];
			Affinity			= ThreadAffinity.Create();
			mComponentTypeCount = 1;
			Instance			= this;

			EntitySystemLog<TEntity>.Open();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ComponentID<TEntity, TComponent> RegisterComponentType<TComponent>()
							where TComponent : class
		{
			if( mComponentTypeCount == kMaxComponentCount )
			{
				throw new InvalidOperationException( "At most " + ( kMaxComponentCount - 1 ) + " component types" );
			}

			var id = new ComponentID<TEntity, TComponent>( mComponentTypeCount++ );
			EntitySystemLog<TEntity>.LogComponentTypeAdd( id );
			return id;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Entity<TEntity> CreateEntity()
		{
			int index = SlotStates.Allocate();
			var entity = new Entity<TEntity> { Index = index, Generation = ++Slots[index].Generation };
			EntitySystemLog<TEntity>.LogEntityCreate( entity );
			return entity;
		}

		/// <summary>
		/// Drops the entity's components and frees its slot; a handle that is no longer valid is
		/// ignored, so it cannot destroy the slot's next entity.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DestroyEntity( Entity<TEntity> entity )
		{
			if( !IsValid( entity ) )
			{
				return;
			}

			EntitySystemLog<TEntity>.LogEntityDestroy( entity );
			Array.Clear( Components, entity.Index * kMaxComponentCount, kMaxComponentCount );
			Slots[entity.Index].ComponentFlags.Clear();
			SlotStates.Free( entity.Index );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsValid( Entity<TEntity> entity )
		{
			return (uint)entity.Index < (uint)Slots.Length &&
				   SlotStates.IsAllocated( entity.Index ) &&
				   Slots[entity.Index].Generation == entity.Generation;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EntityQuery<TEntity> Query()
		{
			return new EntityQuery<TEntity>( this );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Shutdown()
		{
			EntitySystemLog<TEntity>.Close();
		}
	}
}
