/*
 * Equality comparers that treat two references as equal only when they are the same instance. Hash
 * codes come from RuntimeHelpers.GetHashCode, which ignores any GetHashCode override, so hashing
 * agrees with identity. The non-generic form works on object, and the generic form is limited to
 * reference types.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Collections
{
    public class ReferenceEqualityComparer : IEqualityComparer, IEqualityComparer<object>
    {
        /// <summary>
        /// A public static field that is not readonly, so this shared instance can be reassigned.
        /// </summary>
        public static ReferenceEqualityComparer Default = new ReferenceEqualityComparer();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public new bool Equals(object x, object y)
        {
            return ReferenceEquals(x, y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }

    public class ReferenceEqualityComparer<T> : IEqualityComparer, IEqualityComparer<T> where T : class
    {
        /// <summary>
        /// The per-type shared instance. Like the non-generic Default, it is a field that can be
        /// reassigned.
        /// </summary>
        public static ReferenceEqualityComparer<T> Default = new ReferenceEqualityComparer<T>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public new bool Equals(object x, object y)
        {
            return ReferenceEquals(x, y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public new bool Equals(T x, T y)
        {
            return ReferenceEquals(x, y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(T obj)
        {
            // Identity hash of the instance itself, matching Equals(T, T) for use in dictionaries
            // and hash sets.
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }
}
