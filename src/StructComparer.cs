/*
 * Equality comparer for struct keys that calls the typed IEquatable<T>.Equals, so comparing two
 * values needs no boxing through object.Equals.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public class StructComparer<T> : IEqualityComparer<T>
        where T : struct, IEquatable<T>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(T x, T y) => x.Equals(y);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(T obj) => obj.GetHashCode();
    }
}
