/*
 * Builds and caches one property accessor per PropertyInfo. TryGetAccessor looks the property up
 * in a concurrent dictionary. On a miss it creates a PropertyAccessor closed over the property's
 * type and its reflected type. Any failure is written to the debug output and reported as false.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Utility
{
    public static class PropertyInfoHelper
    {
        private const int kExpectedConcurrency = 1;
        private const int kExpectedCapacity = 1000;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetAccessor(PropertyInfo propertyInfo, out IPropertyAccessor accessor)
        {
            try
            {
                // A failed construction adds nothing to the cache, so it is retried on the next
                // call; under contention GetOrAdd may run the factory more than once for the same
                // key.
                accessor = sCache.GetOrAdd(propertyInfo, sAccessorConstructor);
                return true;
            }
            catch (Exception e)
            {
                // Debug.WriteLine is compiled out of builds without DEBUG, so there the failure
                // shows only through the false result.
                System.Diagnostics.Debug.WriteLine(e.Message);
                accessor = null;
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IPropertyAccessor ConstructAccessorFromInfo(PropertyInfo propertyInfo)
        {
            var propertyType = propertyInfo.PropertyType;
            var accessorType = typeof(PropertyAccessor<,>).MakeGenericType(propertyType, propertyInfo.ReflectedType);

            return (IPropertyAccessor)Activator.CreateInstance(accessorType, propertyInfo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static PropertyInfoHelper()
        {
            sCache = new ConcurrentDictionary<PropertyInfo, IPropertyAccessor>(kExpectedConcurrency, kExpectedCapacity);
            // Storing the method-group delegate once lets every GetOrAdd call reuse it.
            sAccessorConstructor = ConstructAccessorFromInfo;
        }

        private static System.Collections.Concurrent.ConcurrentDictionary<System.Reflection.PropertyInfo, IPropertyAccessor> sCache;
        private static System.Func<System.Reflection.PropertyInfo, IPropertyAccessor> sAccessorConstructor;
    }
}
