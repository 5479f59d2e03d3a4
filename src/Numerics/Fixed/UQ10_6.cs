/*
 * Represents an unsigned fixed-point number as a 16-bit raw value whose low 6 bits hold the
 * fraction, so a raw 64 is one unit. Every value goes through the private constructor, which
 * saturates raws above 65535 to 65535. The operators widen to uint first, so overflow reaches that
 * clamp instead of wrapping. Subtraction floors at zero, multiplication rounds half up and
 * division truncates. Equality, ordering and hashing all use the raw value.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Fixed
{
    public struct UQ10_6 : System.IEquatable<UQ10_6>, System.IComparable<UQ10_6>
    {
        // Fields and constants

        public const int kIntegerBits = 10;
        public const int kFractionalBits = 6;

        private const int kMaxRawValue = 65535;
        private const int kOne = 64;
        private const int kHalf = 32;
        private const int kFractionalMask = 63;

        public static readonly UQ10_6 MaxValue = FromRaw(kMaxRawValue);
        public static readonly UQ10_6 Epsilon = FromRaw(1);

        private ushort mRawValue;

        // Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        private UQ10_6(uint rawValue)
        {
            // Saturates rather than wraps: raws 40000 + 40000 = 80000 are stored as 65535.
            mRawValue = (ushort)(rawValue <= kMaxRawValue ? rawValue : kMaxRawValue);
        }

        // Factories

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UQ10_6 FromRaw(ushort rawValue)
        {
            uint value = rawValue;
            return new UQ10_6(value);
        }

        // Functions 

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ushort ToRaw()
        {
            return mRawValue;
        }

        // Operators

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UQ10_6 operator +(UQ10_6 x, UQ10_6 y)
        {
            return new UQ10_6((uint)(x.mRawValue + y.mRawValue));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UQ10_6 operator -(UQ10_6 x, UQ10_6 y)
        {
            // Any y that is not smaller than x gives zero, so raws 10 - 20 yield 0 instead of
            // wrapping.
            return new UQ10_6(x.mRawValue > y.mRawValue ? (uint)(x.mRawValue - y.mRawValue) : 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UQ10_6 operator *(UQ10_6 x, UQ10_6 y)
        {
            uint full_product = (uint)x.mRawValue * (uint)y.mRawValue;
            // Raws below 65536 multiply within uint, and dropping 6 bits restores the scale: 1.5 ×
            // 1.5 is 96 × 96 = 9216, which shifts to 144, meaning 2.25.
            uint raw_product = full_product >> kFractionalBits;

            // round to nearest
            if ((full_product & kFractionalMask) >= kHalf)
            {
                // Ties round up: raws 1 × 32 give 32, which shifts to 0 and becomes 1 because the
                // dropped bits equal exactly half.
                raw_product++;
            }

            return new UQ10_6(raw_product);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UQ10_6 operator /(UQ10_6 x, UQ10_6 y)
        {
            // Pre-shifting keeps the quotient at the 6-bit scale, and the division truncates: raws
            // 64 / 192 give 21, about 0.328. A zero divisor throws DivideByZeroException.
            return new UQ10_6(((uint)x.mRawValue << kFractionalBits) / (uint)y.mRawValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static explicit operator UQ10_6(ushort value)
        {
            // Integer parts above 1023 saturate: 1024 shifts to 65536, which is stored as 65535.
            return new UQ10_6((uint)value << kFractionalBits);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static explicit operator ushort(UQ10_6 value)
        {
            // Drops the fraction, so raw 127 converts to 1.
            return (ushort)(value.mRawValue >> kFractionalBits);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static explicit operator UQ10_6(uint value)
        {
            return new UQ10_6((uint)value << kFractionalBits);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static explicit operator UQ10_6(float value)
        {
            // The cast truncates, so 0.999 scales to 63.936 and is stored as raw 63.
            return new UQ10_6((uint)(value * kOne));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static explicit operator float(UQ10_6 value)
        {
            return (float)value.mRawValue / kOne;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(UQ10_6 x, UQ10_6 y)
        {
            return x.mRawValue == y.mRawValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(UQ10_6 x, UQ10_6 y)
        {
            return x.mRawValue != y.mRawValue;
        }

        // System.IComparable<UQ10_6> implementation

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(UQ10_6 other)
        {
            return mRawValue.CompareTo(other.mRawValue);
        }

        // System.IEquatable<UQ10_6> implementation

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(UQ10_6 other)
        {
            return mRawValue == other.mRawValue;
        }

        // System.Object overrides

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object other)
        {
            return other is UQ10_6 && Equals((UQ10_6)other);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            return mRawValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // The fraction is truncated to hundredths: raw 100 is 1 + 36/64, and 36 × 100 / 64 =
            // 56, so it prints 1.56.
            return string.Format("{0}.{1:00}", (ushort)this, (mRawValue & kFractionalMask) * 100 / kOne);
        }
    }
}
