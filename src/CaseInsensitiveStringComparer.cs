/*
 * Supplies an ordinal, case-insensitive string equality comparer as a field-free struct, with a
 * shared default instance in Comparer. Equals and GetHashCode both use OrdinalIgnoreCase, so
 * strings that compare equal also hash equally.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public struct CaseInsensitiveStringComparer : IEqualityComparer<string>
    {
        public static readonly CaseInsensitiveStringComparer Comparer = default;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(string x, string y) => String.Equals(x, y, StringComparison.OrdinalIgnoreCase);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(string obj)
        {
            unchecked
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
            }
        }
    }
}
