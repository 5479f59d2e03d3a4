// StringExtensions: culture-invariant string comparisons that the asset graph calls.
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Extensions
{
    /// <summary>
    /// Compares with invariant-culture linguistic rules, not ordinally; two nulls count as equal,
    /// and a null against a non-null string as unequal.
    /// </summary>
    public static class StringExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EqualsInvariant(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.InvariantCulture);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EqualsAnyInvariant(this string value, params string[] others)
        {
            // Returns at the first match, so an empty list gives false, and a null value matches a
            // null entry.
            foreach (var other in others)
            {
                if (value.EqualsInvariant(other))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
