/*
 * Type helpers of the service context: the key of a service is its static type, so a service
 * added as an interface is found by that interface.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Services
{
    public static class ReflectionServices
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Type GetType<T>(T obj)
        {
            return typeof(T);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Type GetType<T>()
        {
            return typeof(T);
        }

        /// <summary> The type's name with its generic arguments, e.g. IUse&lt;IFoo&gt;. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTypeFriendlyName(Type type)
        {
            if (!type.IsGenericType)
                return type.Name;

            string name = type.Name.Substring(0, type.Name.IndexOf('`'));
            return name + "<" + string.Join(",", type.GetGenericArguments().Select(GetTypeFriendlyName)) + ">";
        }
    }

    /// <summary>
    /// The global services, consulted before a context's own. This library registers none, so
    /// every lookup falls through to the context.
    /// </summary>
    public static class Service
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGet<TService>(out TService service) where TService : class
        {
            service = null;
            return false;
        }
    }
}
