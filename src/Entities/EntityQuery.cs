/*
 * Describes a filter over one entity system's slots: components every match must have and
 * components it must lack, each kept as a 128-bit flag set. Has and HasNot return new query
 * values, so a base query can be reused and extended without being changed. Enumeration walks the
 * indices that the system's SlotStates enumerator yields and keeps the slots whose component flags
 * pass both masks; Do runs a delegate on each match and returns the query so calls can chain. A
 * query with no masks set matches every yielded slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;

namespace Carbon.Core.Entities
{
	public struct EntityQuery<TEntity> : IEnumerable<Entity<TEntity>>
							where TEntity : EntityType
	{
		private readonly EntitySystem<TEntity> mEntitySystem;
		/// <summary>
		/// Bit i set means component index i is required; mHasNone marks forbidden indices the same
		/// way. Setting the same index in both makes every slot fail.
		/// </summary>
		private		 BoolArray128			   mHasAll;
		private		 BoolArray128			   mHasNone;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal EntityQuery( EntitySystem<TEntity> entitySystem )
		{
			//
			// Initialize
			//

			mEntitySystem	= entitySystem;
			mHasAll			= default(BoolArray128);
			mHasNone		= default(BoolArray128);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EntityQuery<TEntity> Has<TComponent>( ComponentID<TEntity, TComponent> id )
							where TComponent : class
		{
			// The object initializer overrides the cleared masks that the constructor set, ORing
			// in this ID's bit; calling Has twice with one ID leaves the mask unchanged.
			return new EntityQuery<TEntity>( mEntitySystem )
			{
				mHasAll = mHasAll | new BoolArray128( id.ComponentIndex ),
				mHasNone = mHasNone
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EntityQuery<TEntity> HasNot<TComponent>( ComponentID<TEntity, TComponent> id )
		                    where TComponent : class
		{
			return new EntityQuery<TEntity>( mEntitySystem )
			{
				mHasAll = mHasAll,
				mHasNone = mHasNone | new BoolArray128( id.ComponentIndex )
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EntityQuery<TEntity> Do( Action<Entity<TEntity>> process )
		{
			// Each foreach calls GetEnumerator, so every Do writes a Query log row and tests the
			// filter again against the current slot flags.
			foreach( var entity in this )
			{
				process( entity );
			}

			return this;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EntityQuery<TEntity> Do<T1>( Action<Entity<TEntity>, T1> process, T1 p1 )
		{
			foreach( var entity in this )
			{
				process( entity, p1 );
			}

			return this;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EntityQuery<TEntity> Do<T1, T2>( Action<Entity<TEntity>, T1, T2> process, T1 p1, T2 p2 )
		{
			foreach( var entity in this )
			{
				process( entity, p1, p2 );
			}

			return this;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EntityQuery<TEntity> Do<T1, T2, T3>( Action<Entity<TEntity>, T1, T2, T3> process, T1 p1, T2 p2, T3 p3 )
		{
			foreach( var entity in this )
			{
				process( entity, p1, p2, p3 );
			}

			return this;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EntityQuery<TEntity> Do<T1, T2, T3, T4>( Action<Entity<TEntity>, T1, T2, T3, T4> process, T1 p1, T2 p2, T3 p3, T4 p4 )
		{
			foreach( var entity in this )
			{
				process( entity, p1, p2, p3, p4 );
			}

			return this;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EntityQuery<TEntity> Do<T1, T2, T3, T4, T5>( Action<Entity<TEntity>, T1, T2, T3, T4, T5> process, T1 p1, T2 p2, T3 p3, T4 p4, T5 p5 )
		{
			foreach( var entity in this )
			{
				process( entity, p1, p2, p3, p4, p5 );
			}

			return this;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Enumerator GetEnumerator()
		{
			//
			// Log as query
			//

			EntitySystemLog<TEntity>.LogQuery( "All", mHasAll, mHasNone, mEntitySystem.SlotStates.Maximum - mEntitySystem.SlotStates.Minimum, mEntitySystem.SlotStates.Minimum, mEntitySystem.SlotStates.Maximum );

			//
			// Construct enumerator
			//

			return new Enumerator( mEntitySystem, mHasAll, mHasNone );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		IEnumerator<Entity<TEntity>> IEnumerable<Entity<TEntity>>.GetEnumerator()
		{
			return GetEnumerator();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public struct Enumerator : IEnumerator<Entity<TEntity>>
		{
			private EntitySystem<TEntity> mEntitySystem;
			private IndexPool.Enumerator  mEntityIndexEnumerator;
			private Entity<TEntity>		  mCurrent;
			private BoolArray128		  mHasAll;
			private BoolArray128		  mHasNone;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal Enumerator( EntitySystem<TEntity> entitySystem, BoolArray128 hasAll, BoolArray128 hasNone )
			{
				//
				// Initialize
				//

				mEntitySystem			= entitySystem;
				// Captures the index enumerator now; Reset takes a new one from SlotStates, but
				// mCurrent keeps the last match until MoveNext succeeds again.
				mEntityIndexEnumerator	= entitySystem.SlotStates.GetEnumerator();
				mCurrent				= new Entity<TEntity>();
				mHasAll					= hasAll;
				mHasNone				= hasNone;
			}

			public Entity<TEntity> Current
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return mCurrent;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void Dispose()
			{
				//
				// Clear
				//

				mEntitySystem = null;
			}

			object System.Collections.IEnumerator.Current
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return Current;
				}
			}

			/// <summary>
			/// Loops until an index passes the test, so a false return means the index enumerator
			/// is exhausted. Each test checks the two 64-bit halves A and B: ~flags &amp; mHasAll
			/// nonzero means a required component is missing, and flags &amp; mHasNone nonzero
			/// means a forbidden one is present. E.g. with mHasAll {3} and mHasNone {5}, flags {3}
			/// pass, flags {3,5} fail on the second mask, and flags {5} fail on both.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MoveNext()
			{
				//
				// Move to next element
				//

				while( mEntityIndexEnumerator.MoveNext() )
				{
					//
					// Build candidate
					//

					var candidate = new Entity<TEntity>
					{
						Index = mEntityIndexEnumerator.Index,
						Generation = mEntitySystem.Slots[mEntityIndexEnumerator.Index].Generation
					};

					//
					// Get data associated with candidate
					//

					var data = mEntitySystem.Slots[candidate.Index];

					//
					// Test if slot and candidate disagree on generation
					//

					if( data.Generation != candidate.Generation )
					{
						//
						// Skip
						//

						continue;
					}

					//
					// Reject candidates lacking requested components
					//

					if( (~data.ComponentFlags & mHasAll).A != 0ul ||
						(~data.ComponentFlags & mHasAll).B != 0ul ||
						(data.ComponentFlags & mHasNone).A != 0ul ||
						(data.ComponentFlags & mHasNone).B != 0ul )
					{
						//
						// Skip
						//

						continue;
					}

					//
					// Accept candidate
					//

					mCurrent = candidate;

					//
					// Success
					//

					return true;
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
				// Reset enumerator
				//

				mEntityIndexEnumerator = mEntitySystem.SlotStates.GetEnumerator();
			}
		}
	}
}
