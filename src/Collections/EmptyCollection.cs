/*
 * Provides one shared zero-capacity, fixed-capacity Collection for each element type T.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Collections
{
    public static class EmptyCollection<T>
    {
        public static readonly Collection<T> Empty = new Collection<T>(0, true);
    }
}
