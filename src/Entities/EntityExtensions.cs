/*
 * Extension methods that let a typed entity handle be checked for validity, have components added,
 * removed, fetched, tested for and iterated, and that build a checksum over a collection of
 * entities. Each component call takes a ComponentID<TEntity, TComponent>. Because TEntity is
 * inferred from both the entity and the ID, an ID made for another entity type will not compile
 * against this entity. Every method is marked NoInlining, so the JIT keeps each one as a separate
 * call.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;

namespace Carbon.Core.Entities
{
    public static class EntityExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsValid<TEntity>(this Entity<TEntity> entity)
            where TEntity : EntityType
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TComponent GetComponent<TEntity, TComponent>(this Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID)
            where TEntity : EntityType
            where TComponent : class
        {
            return default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TComponent GetComponentNoAffinityCheck<TEntity, TComponent>(this Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID)
            where TEntity : EntityType
            where TComponent : class
        {
            return default;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComponentIterator GetComponents<TEntity>(this Entity<TEntity> entity)
            where TEntity : EntityType
        {
            return default;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasComponent<TEntity, TComponent>(this Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID)
            where TEntity : EntityType
            where TComponent : class
        {
            return default;
        }

        /// <summary>
        /// TComponent is constrained to class, so components are reference types, and a default
        /// TComponent is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddComponent<TEntity, TComponent>(this Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID, TComponent component)
            where TEntity : EntityType
            where TComponent : class
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveComponent<TEntity, TComponent>(this Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID)
            where TEntity : EntityType
            where TComponent : class
        {
            
        }

        /// <summary>
        /// This is not an extension method, because it takes a whole collection rather than one
        /// entity, so it is called as EntityExtensions.GetChecksum(collection).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetChecksum<TEntity>(Collection<Entity<TEntity>> entityCollection)
            where TEntity : EntityType
        {
            return default;
        }
    }
}
