/*
 * Writes a CSV trace, one file per entity type TEntity, of entity creation and destruction,
 * component type registration, component adds and removes, and queries. Every public and internal
 * entry point carries Conditional("FEATURE_ECS_LOG"), so unless that symbol is defined where they
 * are called, the calls and the evaluation of their arguments disappear. Open must run before any
 * Log method, because the private writers use sWriter without a check, and Close ends the file.
 * Each row starts with the sFrame counter, which AdvanceFrame bumps, then the action name and the
 * fields written by the WriteField overloads, each followed by a comma, and WriteLine ends the
 * row.
 */
using Carbon.Core.Collections;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Entities
{
	public static class EntitySystemLog<TEntity>
							where TEntity : EntityType
	{
		/// <summary>
		/// Shared by every log method for this TEntity; as a static field of a generic class, each
		/// entity type has its own writer and frame count. It is null until Open and again after
		/// Close.
		/// </summary>
		private static TextWriter sWriter;
		private static int sFrame;

		private const char kFieldSeparator = ',';

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_ECS_LOG")]
		internal static void Open()
		{
			//
			// Create/Truncate text file for writing
			//

			sWriter = File.CreateText( EntitySystemLogHelper.GetDefaultPath( "ECSLog_" + typeof(TEntity).Name + ".csv", true ) );

			//
			// Start with headers, one a column, the entity's taking two
			//

			WriteField( "Frame" );
			WriteField( "Action" );
			WriteField( "Entity" );
			WriteField( "Generation" );
			WriteField( "Types" );
			WriteField( "Had" );
			WriteField( "HasNow" );
			WriteLine();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_ECS_LOG")]
		internal static void Close()
		{
			//
			// Close
			//

			sWriter?.Close();
			// Nulling lets a later Open replace the writer, and a second Close then does nothing
			// because of the null-conditional call above.
			sWriter = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_ECS_LOG")]
		public static void AdvanceFrame()
		{
			// Only a counter stamped on later rows; nothing here flushes the writer or starts a
			// new file.
			sFrame++;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_ECS_LOG")]
		internal static void LogEntityCreate( Entity<TEntity> entity )
		{
			LogEntityInternal( "CreateEntity", entity );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_ECS_LOG")]
		internal static void LogEntityDestroy( Entity<TEntity> entity )
		{
			LogEntityInternal( "DestroyEntity", entity );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_ECS_LOG")]
		internal static void LogComponentTypeAdd<TComponent>( ComponentID<TEntity, TComponent> id )
																where TComponent : class
		{
			LogComponentTypeInternal( "AddComponentType", id );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_ECS_LOG")]
		internal static void LogComponentAdd<TComponent>( Entity<TEntity> entity, ComponentID<TEntity, TComponent> id, BoolArray128 had, BoolArray128 hasnow )
																where TComponent : class
		{
			LogComponentInternal( "AddComponent", entity, id, had, hasnow );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_ECS_LOG")]
		internal static void LogComponentRemove<TComponent>( Entity<TEntity> entity, ComponentID<TEntity, TComponent> id, BoolArray128 had, BoolArray128 hasnow )
																where TComponent : class
		{
			LogComponentInternal( "RemoveComponent", entity, id, had, hasnow );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_ECS_LOG")]
		internal static void LogQuery( string name, BoolArray128 has, BoolArray128 hasnot, int count, int minindex, int maxindex )
		{
			LogQueryInternal( "Query", name, has, hasnot, count, minindex, maxindex );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void LogEntityInternal( string action, Entity<TEntity> entity )
		{
			//
			// Write fields
			//

			WriteField( sFrame );
			WriteField( action );
			WriteField( entity );
			// Entity rows carry no change sets, so two all-false arrays are written, each as 128
			// zeros, followed by the entity's current component flags.
			WriteField( new BoolArray128() );
			WriteField( new BoolArray128() );
			WriteField( entity.SlotData.ComponentFlags );

			//
			// Line end
			//

			WriteLine();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void LogComponentTypeInternal<TComponent>( string action, ComponentID<TEntity, TComponent> id )
																where TComponent : class
		{
			//
			// Write fields
			//

			WriteField( sFrame );
			WriteField( action );
			// Same text as ComponentID.ToString, e.g. index 3 of a component type named Position
			// gives "#3 Position".
			WriteField( "#" + id.ComponentIndex + " " + typeof(TComponent).Name );
			WriteField( new BoolArray128() );
			WriteField( new BoolArray128() );
			WriteField( new BoolArray128() );

			//
			// Line End
			//

			WriteLine();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void LogComponentInternal<TComponent>( string action, Entity<TEntity> entity, ComponentID<TEntity, TComponent> id, BoolArray128 had, BoolArray128 hasnow )
																where TComponent : class
		{
			//
			// Write fields
			//

			WriteField( sFrame );
			WriteField( action );
			WriteField( entity );
			WriteField( "#" + id.ComponentIndex + " " + typeof(TComponent).Name );
			WriteField( had );
			WriteField( hasnow );

			//
			// Line End
			//

			WriteLine();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void LogQueryInternal( string action, string name, BoolArray128 has, BoolArray128 hasnot, int count, int minindex, int maxindex )
		{
			//
			// Write fields
			//

			WriteField( sFrame );
			WriteField( action );
			WriteField( name );
			WriteField( has );
			WriteField( hasnot );
			// Packs the count and the slot range into one field, e.g. count 12, min 4, max 16
			// gives "12 [4, 16]"; the only caller passes Maximum minus Minimum as the count.
			WriteField( count + " [" + minindex + ", " + maxindex + "]" );

			//
			// Line end
			//

			WriteLine();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void WriteField( int i )
		{
			//
			// Write value
			//

			sWriter.Write( i );

			//
			// Write field separator
			//

			sWriter.Write( kFieldSeparator );

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void WriteField( string s )
		{
			//
			// Write value
			//

			sWriter.Write( s );

			//
			// Write field separator
			//

			sWriter.Write( kFieldSeparator );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void WriteField( Entity<TEntity> e )
		{
			//
			// Write value
			//

			sWriter.Write( e.Index );
			// An entity takes two CSV columns, index then generation, while every other WriteField
			// overload takes one.
			sWriter.Write( kFieldSeparator );
			sWriter.Write( e.Generation );

			//
			// Write field separator
			//

			sWriter.Write( kFieldSeparator );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void WriteField( BoolArray128 b )
		{
		    // Writes one character per index, so every flag array field is a 128-character string
		    // of 0 and 1 with index 0 first; e.g. only index 2 set gives "001" followed by 125
		    // zeros.
		    const int kComponentTypeMaxCount = 128;

			//
			// Write value
			//

			for( int i=0; i<kComponentTypeMaxCount; i++ )
			{
				if( b[ i ] )
				{
					sWriter.Write( "1" );
				}
				else
				{
					sWriter.Write( "0" );
				}
			}

			//
			// Write field separator
			//

			sWriter.Write( kFieldSeparator );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void WriteLine()
		{
			//
			// Write line end
			//

			sWriter.WriteLine();
		}
	}
}
