/*
 * Memoises PhysicalAddress.GetAddressBytes for each distinct hardware address in a static
 * dictionary guarded by a lock, in the same way as the IPAddress cache.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    /// <summary>Extension methods for System.Net.NetworkInformation.PhysicalAddress.</summary>
    public static class PhysicalAddressExtensions
    {
        /// <summary>
        /// Keyed by PhysicalAddress equality; entries are only added, never removed.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<System.Net.NetworkInformation.PhysicalAddress, byte[]> sByteArrayCache =
            new System.Collections.Generic.Dictionary<System.Net.NetworkInformation.PhysicalAddress, byte[]>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] GetCachedAddressBytes(this PhysicalAddress address)
        {
            lock (sByteArrayCache)
            {
                if (!sByteArrayCache.TryGetValue(address, out var bytes))
                {
                    bytes = address.GetAddressBytes();
                    sByteArrayCache.Add(address, bytes);
                }

                // Every hit returns the same array instance, so callers must not write into it.
                return bytes;
            }
        }
    }
}
