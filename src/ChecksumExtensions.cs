/*
 * Extends the Checksum fold to strings, folding each UTF-16 char from the seed, so an empty string
 * yields kHashInitialValue. For entities, it combines 0 with the entity's Index and Generation.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core
{
    public static class ChecksumExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetChecksum(this string str)
        {
            unchecked
            {
                uint hash = (uint) Checksum.kHashInitialValue;

                for (int i = 0; i < str.Length; i++)
                {
                    // Each char widens to uint before the XOR.
                    hash = (hash * 65599u) ^ str[i];
                }

                return (int) hash;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetChecksum<TEntity>(this Entity<TEntity> entity)
            where TEntity : EntityType
        {
            return Checksum.Combine(0, entity.Index, entity.Generation);
        }
    }
}
