/*
 * The Entity<T> checksum of ChecksumExtensions: the handle's index and generation.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Core
{
    public static partial class ChecksumExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetChecksum<TEntity>(this Entity<TEntity> entity)
            where TEntity : EntityType
        {
            uint hash = (uint)Checksum.Combine(0, entity.Index, entity.Generation);
            return (int)hash;
        }
    }
}
