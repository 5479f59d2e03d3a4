/*
 * The Entity<T> converters of SerializationHelpers, kept apart until the entity handle is built.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using LitJson;

namespace Carbon.Core.Serialization
{
	public static partial class SerializationHelpers
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RegisterEntityImportersAndExporters<TEntity>() where TEntity : EntityType
		{
			ExportUtility.RegisterExporter<Entity<TEntity>>(ExportEntityToJSON);
			ImportUtility.RegisterImporter<int, Entity<TEntity>>(ImportEntityFromJSON<TEntity>);
		}

		#region Entities

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ExportEntityToJSON<TEntity>(Entity<TEntity> entity, JsonWriter writer) where TEntity : EntityType
		{
			writer.Write(entity.Reference);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Entity<TEntity> ImportEntityFromJSON<TEntity>(int entityReference) where TEntity : EntityType
		{
			return entityReference;
		}

		#endregion
	}
}
