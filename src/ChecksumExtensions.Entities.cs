/*
 * The Entity<T> checksum of ChecksumExtensions, kept apart until the entity handle is built.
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
            uint hash = (uint)Checksum.Combine(0, entity.Position.x, entity.Position.y, entity.Size.x, entity.Size.y, entity.Speed);
            return (int)hash;
        }
    }
}
