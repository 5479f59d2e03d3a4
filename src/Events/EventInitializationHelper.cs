/*
 * Creates the pools of asynchronous events ahead of use. It finds the event types in the assembly
 * of TEntity and runs the static constructor of AsynchronousEvent<T> for each one.
 */
using Carbon.Core.Entities;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Events
{
    public static class EventInitializationHelper
    {
        private static readonly Type asyncEventType = typeof(AsynchronousEvent<>);

        // Concrete event types whose pooled base is AsynchronousEvent<TheirOwnType>.
        private static Predicate<Type> sTypePred = type =>
        {
            // Keeps only types that AsynchronousEvent<> can be closed over: the first such base
            // must take the type itself, and the type needs a public parameterless constructor.
            // Foo : ExternalEvent<Foo> passes; a Bar deriving from Foo reaches
            // AsynchronousEvent<Foo> and fails.
            if (type.IsAbstract || type.ContainsGenericParameters || !type.IsSubclassOf(typeof(AsynchronousEvent)))
                return false;

            for (Type baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
            {
                if (baseType.IsGenericType && baseType.GetGenericTypeDefinition() == asyncEventType)
                    return baseType.GetGenericArguments()[0] == type && type.GetConstructor(Type.EmptyTypes) != null;
            }

            return false;
        };

        [ThreadStatic]
        private static Type[] sMakeGenericTypeParamsScratchpad;

        public static void WarmUpEvents<TEntity>() where TEntity : EntityType
        {
            // Thread-static fields get no initializer on other threads, so each thread creates its
            // own array here.
            if (sMakeGenericTypeParamsScratchpad == null)
                sMakeGenericTypeParamsScratchpad = new Type[1];

            Type[] eventTypes = Array.FindAll(typeof(TEntity).Assembly.GetTypes(), sTypePred);
            foreach (Type eventType in eventTypes)
            {
                sMakeGenericTypeParamsScratchpad[0] = eventType;
                Type pooledEventType = asyncEventType.MakeGenericType(sMakeGenericTypeParamsScratchpad);

                // Creates the event pool ahead of the first use.
                RuntimeHelpers.RunClassConstructor(pooledEventType.TypeHandle);
            }
        }
    }
}
