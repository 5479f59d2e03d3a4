/*
 * Converts integers between host byte order and network (big-endian) order. Each HTON overload
 * checks BitConverter.IsLittleEndian. On little-endian hosts it reverses the bytes with shifts and
 * masks, and on big-endian hosts it returns the value untouched. Every NTOH overload forwards to
 * the matching HTON, since reversing the bytes twice restores the original value.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public static class Bytewise
    {
        #region Host To Network

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ushort HTON(ushort val)
        {
            // On a little-endian host, 0x1234 comes back as 0x3412.
            if (BitConverter.IsLittleEndian)
            {
                return unchecked((ushort)
                       ((val >> 8) |
                       (val << 8)));
            }
            return val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static short HTON(short val)
        {
            if (BitConverter.IsLittleEndian)
            {
                // Casting to ushort first keeps a negative value from sign-extending into the
                // shifted-down byte. Bits pushed above 16 by the left shift are dropped by the
                // unchecked cast, so -2 (0xFFFE) becomes 0xFEFF.
                return unchecked((short)
                       ((((ushort)val) >> 8) |
                       ((((ushort)val) << 8))));
            }
            return val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static uint HTON(uint val)
        {
            if (BitConverter.IsLittleEndian) {
                // Each term moves one byte to its mirrored position, so 0x11223344 becomes
                // 0x44332211.
                return  ((val >> 24) & 0x000000FF) |
                        ((val << 8)  & 0x00FF0000) |
                        ((val >> 8)  & 0x0000FF00) |
                        ((val << 24) & 0xFF000000);
            }
            return val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int HTON(int val)
        {
            if (BitConverter.IsLittleEndian)
            {
                // Right shifts on int are arithmetic, so the masks clear the copied sign bits.
                // Mixing int with the uint masks evaluates in long, and the unchecked cast cuts
                // the result back to 32 bits.
                return unchecked((int)
                       (((val >> 24) & 0x000000FF) |
                       ((val << 8) & 0x00FF0000) |
                       ((val >> 8) & 0x0000FF00) |
                       ((val << 24) & 0xFF000000)));
            }
            return val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ulong HTON(ulong val)
        {
            if (BitConverter.IsLittleEndian)
            {
                // Shifts on ulong fill with zeros, so the two outermost terms need no mask.
                return unchecked(
                       ((val >> 56) |
                       ((val << 40) & 0x00FF000000000000) |
                       ((val << 24) & 0x0000FF0000000000) |
                       ((val << 8) & 0x000000FF00000000) |
                       ((val >> 8) & 0x00000000FF000000) |
                       ((val >> 24) & 0x0000000000FF0000) |
                       ((val >> 40) & 0x000000000000FF00) |
                       (val << 56)));
            }
            return val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long HTON(long val)
        {
            if (BitConverter.IsLittleEndian)
            {
                // On a signed value, the shift by 56 copies the sign bit down, so unlike the ulong
                // form it is masked to its low byte.
                return unchecked(
                       (((val >> 56) & 0x00000000000000FF) |
                       ((val << 40) & 0x00FF000000000000) |
                       ((val << 24) & 0x0000FF0000000000) |
                       ((val << 8) & 0x000000FF00000000) |
                       ((val >> 8) & 0x00000000FF000000) |
                       ((val >> 24) & 0x0000000000FF0000) |
                       ((val >> 40) & 0x000000000000FF00) |
                       (val << 56)));
            }
            return val;
        }

        #endregion

        #region Network To Host

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ushort NTOH(ushort val)
        {
            // A byte swap is its own inverse, so converting from network order is the same
            // operation.
            return HTON(val);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static short NTOH(short val)
        {
            return HTON(val);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static uint NTOH(uint val)
        {
            return HTON(val);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int NTOH(int val)
        {
            return HTON(val);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ulong NTOH(ulong val)
        {
            return HTON(val);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long NTOH(long val)
        {
            return HTON(val);
        }

        #endregion
    }
}
