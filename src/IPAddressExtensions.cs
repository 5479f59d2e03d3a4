/*
 * Computes IPv4 and IPv6 subnet values byte by byte from an address and a subnet mask. Every
 * method gets its bytes through GetCachedAddressBytes, which memoises GetAddressBytes for each
 * distinct IPAddress in a static dictionary shared by all threads under a lock. GetNetworkAddress
 * ANDs the address with the mask, GetBroadcastAddress ORs the address with the inverted mask, and
 * IsSameSubnetRange compares the masked bytes of two addresses. GetNetworkClass inspects only the
 * first four mask bytes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    /// <summary>Extension methods for System.Net.IPAddresses.</summary>
    public static class IPAddressExtensions
    {
        /// <summary>
        /// Keyed by IPAddress value equality; entries are only ever added, one per distinct address
        /// seen.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<System.Net.IPAddress, byte[]> sByteArrayCache =
            new System.Collections.Generic.Dictionary<System.Net.IPAddress, byte[]>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] GetCachedAddressBytes(this IPAddress address)
        {
            // The lock makes the lookup and the add a single step, so two threads that both miss
            // the same address cannot both call Add, which would throw on the duplicate key.
            lock (sByteArrayCache)
            {
                if (!sByteArrayCache.TryGetValue(address, out var bytes))
                {
                    bytes = address.GetAddressBytes();
                    sByteArrayCache.Add(address, bytes);
                }

                // The same array instance is handed to every caller for that address, so writing
                // into it changes what later callers read.
                return bytes;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IPAddressClass GetNetworkClass(this IPAddress address, IPAddress subnetMask)
        {
            var bytesNetwork = address.GetCachedAddressBytes();
            var bytesSubnet = subnetMask.GetCachedAddressBytes();

            // Both reference masks go through BitConverter exactly as the real mask does, so the
            // comparison holds whatever the machine's byte order.
            var classA = BitConverter.ToInt32(new byte[] {255, 0, 0, 0}, 0);
            var classB = BitConverter.ToInt32(new byte[] {255, 255, 0, 0}, 0);

            var networkInt = BitConverter.ToInt32(bytesNetwork, 0);
            var subnetMaskInt = BitConverter.ToInt32(bytesSubnet, 0);

            if (subnetMaskInt == classA)
                return IPAddressClass.ClassA;
            else if (subnetMaskInt == classB)
                return IPAddressClass.ClassB;
            return IPAddressClass.ClassC;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
        {
            // The length follows the address family, 16 bytes for IPv6 and 4 otherwise, and the
            // mask must have at least as many bytes.
            var broadcast = new byte[address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? 16 : 4];
            var bytesNetwork = address.GetCachedAddressBytes();
            var bytesSubnet = subnetMask.GetCachedAddressBytes();
            for (int i = 0; i < broadcast.Length; i++)
                broadcast[i] = (byte) (bytesNetwork[i] | (~bytesSubnet[i] & 0xFF));
            IPAddress broadcastAddress = new IPAddress(broadcast);
            return broadcastAddress;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
        {
            var addrBytes = address.GetCachedAddressBytes();
            var maskBytes = subnetMask.GetCachedAddressBytes();
            var network = new byte[addrBytes.Length];

            for (int i = 0; i < network.Length; i++)
                network[i] = (byte) (addrBytes[i] & maskBytes[i]);
            IPAddress networkAddress = new IPAddress(network);
            return networkAddress;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsSameSubnetRange(this IPAddress address, IPAddress network, IPAddress subnetMask)
        {
            var addrBytes = address.GetCachedAddressBytes();
            var networkBytes = network.GetCachedAddressBytes();
            var maskBytes = subnetMask.GetCachedAddressBytes();

            for (int i = 0; i < addrBytes.Length; i++)
            {
                if ((addrBytes[i] & maskBytes[i]) != (networkBytes[i] & maskBytes[i]))
                    return false;
            }

            return true;
        }
    }
}
