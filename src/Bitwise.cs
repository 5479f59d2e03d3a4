using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public static class Bitwise
    {
        private const ulong m1 = 0x5555555555555555;
        private const ulong m2 = 0x3333333333333333;
        private const ulong m4 = 0x0f0f0f0f0f0f0f0f;
        private const ulong m8 = 0x00ff00ff00ff00ff;
        private const ulong m16 = 0x0000ffff0000ffff;
        private const ulong m32 = 0x00000000ffffffff;
        private const ulong hff = 0xffffffffffffffff;

        private const ulong h01 = 0x0101010101010101;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ulong HammingWeight(ulong x)
        {
            x -= (x >> 1) & m1;
            x = (x & m2) + ((x >> 2) & m2);
            x = (x + (x >> 4)) & m4;
            return unchecked((x * h01) >> 56);  
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ulong Reverse(ulong x)
        {
            x = ((x >> 1) & m1) | ((x & m1) << 1);
            x = ((x >> 2) & m2) | ((x & m2) << 2);
            x = ((x >> 4) & m4) | ((x & m4) << 4);
            x = ((x >> 8) & m8) | ((x & m8) << 8);
            x = ((x >> 16) & m16) | ((x & m16) << 16);
            x = ((x >> 32) & m32) | ((x & m32) << 32);
            return x;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte Reverse(byte x)
        {
            return (byte) ((x >> 7) | ((x >> 5) & 0x02) | ((x >> 3) & 0x04) | ((x >> 1) & 0x08) |
                           ((x << 7) & 0x80) | ((x << 5) & 0x40) | ((x << 3) & 0x20) | ((x << 1) & 0x10));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ulong Invert(ulong x) => hff ^ x;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static uint RoundUpPowerOf2(uint i)
        {
            i--;
            i |= i >> 1;
            i |= i >> 2;
            i |= i >> 4;
            i |= i >> 8;
            i |= i >> 16;
            i++;
            return i;
        }

        private static readonly uint[] sLogMasks = new uint[] { 0x2, 0xC, 0xF0, 0xFF00, 0xFFFF0000 };
        private static readonly int[] sPowerTable = new int[] { 1, 2, 4, 8, 16 };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Log2ForPowerOf2(int powerOfTwo) => Log2ForPowerOf2((uint)powerOfTwo);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Log2ForPowerOf2(uint powerOfTwo)
        {
            // Note that this is a power-of-2 optimization only, and only works on powers of two.

            int r = 0;

            if ((powerOfTwo & 0xAAAAAAAA) != 0) r |= 1;

            for (int i = 4; i >= 0 && powerOfTwo > 1; --i)
            {
                if ((powerOfTwo & sLogMasks[i]) != 0)
                {
                    powerOfTwo >>= sPowerTable[i];
                    r |= sPowerTable[i];
                }
            }

            return r;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int PowerOf10(uint powerOfTen)
        {
            if (powerOfTen == 0) return 1;

            int r = 1;

            for (uint i = 0; i < powerOfTen; ++i)
            {
                r *= 10;
            }

            return r;
        }

        // flag ByteSize default 4
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static uint CircularShiftLeft(uint valueToShift, uint shiftAmount, uint flagByteSize = 4)
        {
            // For any integer n, the value n mod 32 is in the range [0, 31].

            // Doing a shift left 32 bits (or more) on a 32-bit number could be an error.
            // The x86 SHL instruction (and x86-64) uses the bottom 5 bits of the shift value(32 bit operands),
            // so shifting by 32 bits is the same as shifting by zero bits,
            // and a shift 33 bits is the same as shifting by one bit, and so on.

            uint mask = (uint)(((int)flagByteSize) * 8 - 1);
            shiftAmount &= mask;
            return (valueToShift << (int)shiftAmount) | (valueToShift >> (int)(-shiftAmount & mask));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static uint CircularShiftRight(uint valueToShift, uint shiftAmount, uint flagByteSize = 4)
        {
            uint mask = (uint)(((int)flagByteSize) * 8 - 1);
            shiftAmount &= mask;
            return (valueToShift >> (int)shiftAmount) | (valueToShift << (int)(-shiftAmount & mask));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static uint Make01(uint x)
        {
            return (x | (x >> 1) | (x >> 2) | (x >> 3) | (x >> 4) | (x >> 5)) & 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Make01(int x)
        {
            return (x | (x >> 1) | (x >> 2) | (x >> 3) | (x >> 4) | (x >> 5)) & 1;
        }
    }
}
