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
using Carbon.Core.Threading;

namespace Carbon.Core.Entities
{
    public static class EntityExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsValid<TEntity>(this Entity<TEntity> entity)
            where TEntity : EntityType
        {
            return EntitySystem<TEntity>.Instance.IsValid(entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TComponent GetComponent<TEntity, TComponent>(this Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID)
            where TEntity : EntityType
            where TComponent : class
        {
            EntitySystem<TEntity>.Instance.Affinity.Validate();
            return GetComponentNoAffinityCheck(entity, componentID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TComponent GetComponentNoAffinityCheck<TEntity, TComponent>(this Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID)
            where TEntity : EntityType
            where TComponent : class
        {
            return EntitySystem<TEntity>.Instance.Components[entity.Index * EntitySystem<TEntity>.kMaxComponentCount + componentID.ComponentIndex] as TComponent;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComponentIterator GetComponents<TEntity>(this Entity<TEntity> entity)
            where TEntity : EntityType
        {
            return new ComponentIterator(entity.SlotData.ComponentFlags, EntitySystem<TEntity>.Instance.Components, entity.Index * EntitySystem<TEntity>.kMaxComponentCount);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasComponent<TEntity, TComponent>(this Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID)
            where TEntity : EntityType
            where TComponent : class
        {
            return entity.SlotData.ComponentFlags[componentID.ComponentIndex];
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
            var system = EntitySystem<TEntity>.Instance;
            var had = system.Slots[entity.Index].ComponentFlags;
            system.Components[entity.Index * EntitySystem<TEntity>.kMaxComponentCount + componentID.ComponentIndex] = component;
            system.Slots[entity.Index].ComponentFlags[componentID.ComponentIndex] = true;
            EntitySystemLog<TEntity>.LogComponentAdd(entity, componentID, had, system.Slots[entity.Index].ComponentFlags);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveComponent<TEntity, TComponent>(this Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID)
            where TEntity : EntityType
            where TComponent : class
        {
            var system = EntitySystem<TEntity>.Instance;
            var had = system.Slots[entity.Index].ComponentFlags;
            system.Components[entity.Index * EntitySystem<TEntity>.kMaxComponentCount + componentID.ComponentIndex] = null;
            system.Slots[entity.Index].ComponentFlags[componentID.ComponentIndex] = false;
            EntitySystemLog<TEntity>.LogComponentRemove(entity, componentID, had, system.Slots[entity.Index].ComponentFlags);
        }

        /// <summary>
        /// This is not an extension method, because it takes a whole collection rather than one
        /// entity, so it is called as EntityExtensions.GetChecksum(collection).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetChecksum<TEntity>(Collection<Entity<TEntity>> entityCollection)
            where TEntity : EntityType
        {
            int checksum = 0;
            foreach (var entity in entityCollection)
            {
                checksum = Checksum.Combine(checksum, entity.Reference);
            }
            return checksum;
        }
    }
}
