/*
 * Keeps a running 32-bit hash in mSum, seeded with kHashInitialValue. Callers feed it through
 * Append, which multiplies the sum by kHashMultiplier and XORs in the value, or through Add, a
 * plain wrapping sum. The static Combine overloads run the same multiply-and-XOR fold from the
 * seed over their arguments. So Combine(a, b) gives the sum a fresh instance holds after Append(a)
 * then Append(b). Equality and hashing look only at the current sum, and Reset returns the
 * instance to the seed so it can be reused.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public sealed class Checksum : IEquatable<Checksum>, IResettable
    {
        /// <summary>
        /// Multiplier applied to the running hash before each value is XORed in. Every fold in this
        /// class uses it, and the string checksum extension repeats it as a literal.
        /// </summary>
        private const int kHashMultiplier = 65599;
        /// <summary>
        /// Seed for every new or reset instance and for each Combine call; Combine on an empty
        /// array returns it unchanged.
        /// </summary>
        public const int kHashInitialValue = unchecked((int) 0x811c9dc5);

        /// <summary>
        /// Sole state; every getter, equality check and ToString reads only this value.
        /// </summary>
        private int mSum = kHashInitialValue;

        /// <summary>
        /// Sum, RawValue and GetChecksum all return the same signed value.
        /// </summary>
        public int Sum { [MethodImpl(MethodImplOptions.NoInlining)] get => mSum; }

        public const int kInvalidCheckSum = 0;

        /// <summary>
        /// New instances start at the seed through mSum's initializer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public Checksum() { }

        /// <summary>
        /// Restores a previously read RawValue, so appending here continues exactly as on the
        /// instance it came from.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public Checksum(int rawValue) => mSum = rawValue;

        public int RawValue { [MethodImpl(MethodImplOptions.NoInlining)] get => mSum; }

        /// <summary>
        /// Reinterprets the bits as unsigned, e.g. a sum of -1 reads as 4294967295.
        /// </summary>
        public uint Value { [MethodImpl(MethodImplOptions.NoInlining)] get => unchecked((uint) mSum); }

        // Append folds a value in as one Combine step; 8-byte values go in as two ints, low half first.
        [MethodImpl(MethodImplOptions.NoInlining)] public void Append(int val) => mSum = unchecked((int) (((uint) mSum * kHashMultiplier) ^ (uint) val));

        [MethodImpl(MethodImplOptions.NoInlining)] public void Append(uint val) => Append(unchecked((int) val));

        /// <summary>
        /// The cast to int keeps the low 32 bits. The arithmetic shift yields the high 32 bits with
        /// their sign, which always fits in an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void Append(long val) { Append(unchecked((int) val)); Append((int) (val >> 32)); }

        /// <summary>
        /// Reinterpreted as long, so a ulong and a long with the same bits append identically.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void Append(ulong val) => Append(unchecked((long) val));

        /// <summary>
        /// Appends the raw IEEE bit pattern, so 0.0f and -0.0f append different values (0 and
        /// int.MinValue).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void Append(float val) => Append(BitConverter.SingleToInt32Bits(val));

        /// <summary>
        /// The bit pattern goes through the long overload, so a double adds two folds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void Append(double val) => Append(BitConverter.DoubleToInt64Bits(val));

        /// <summary>
        /// true folds in 1, false folds in 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void Append(bool val) => Append(val ? 1 : 0);

        /// <summary>
        /// Wrapping addition with no mixing step, so a series of Add calls gives the same sum in
        /// any order. For example, Add(3) then Add(5) equals Add(5) then Add(3).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void Add(int val) => mSum = unchecked(mSum + val);

        /// <summary>
        /// Adds the other instance's current sum; the other instance is left unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void Add(Checksum checksum) => Add(checksum.GetChecksum());

        /// <summary>
        /// Adds one to the sum without the multiply step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void Increment() => mSum++;

        /// <summary>
        /// Goes back to the seed, not to kInvalidCheckSum, which is 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            mSum = kHashInitialValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            return mSum;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // The hash code is the raw sum, so equal instances hash alike.
            return GetChecksum();
        }

        /// <summary>
        /// Two instances are equal when their sums match, however those sums were built.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(Checksum other)
        {
            return other.GetHashCode() == this.GetHashCode();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            // A null or non-Checksum argument fails this type test, so it compares unequal.
            if (!(obj is Checksum)) return false;

            return GetHashCode() == obj.GetHashCode();
        }

        /// <summary>
        /// Calls the static object.Equals. That returns true for the same reference or two nulls
        /// and false when only one side is null; otherwise it uses the sum comparison above.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool operator ==(Checksum lhs, Checksum rhs) => Equals(lhs, rhs);
        /// <summary>
        /// Negation of the same static object.Equals call, so null handling matches ==.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static bool operator !=(Checksum lhs, Checksum rhs) => !Equals(lhs, rhs);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Prints the signed sum, not the unsigned Value.
            return $"{mSum}";
        }

        /// <summary>
        /// Unrolled two-value fold. Each later overload adds one more step of the same form. All
        /// give the same result as Combine(int[]) over the same values in the same order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Combine(int val1, int val2)
        {
            unchecked
            {
                // The running hash is multiplied before each XOR, so a value's position changes
                // its contribution.
                uint hash = (uint) kHashInitialValue;

                hash = ((hash * kHashMultiplier) ^ (uint) val1);
                hash = ((hash * kHashMultiplier) ^ (uint) val2);

                return (int) hash;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Combine(int val1, int val2, int val3)
        {
            unchecked
            {
                uint hash = (uint) kHashInitialValue;

                hash = ((hash * kHashMultiplier) ^ (uint) val1);
                hash = ((hash * kHashMultiplier) ^ (uint) val2);
                hash = ((hash * kHashMultiplier) ^ (uint) val3);

                return (int) hash;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Combine(int val1, int val2, int val3, int val4)
        {
            unchecked
            {
                uint hash = (uint) kHashInitialValue;

                hash = ((hash * kHashMultiplier) ^ (uint) val1);
                hash = ((hash * kHashMultiplier) ^ (uint) val2);
                hash = ((hash * kHashMultiplier) ^ (uint) val3);
                hash = ((hash * kHashMultiplier) ^ (uint) val4);

                return (int) hash;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Combine(int val1, int val2, int val3, int val4, int val5)
        {
            unchecked
            {
                uint hash = (uint) kHashInitialValue;

                hash = ((hash * kHashMultiplier) ^ (uint) val1);
                hash = ((hash * kHashMultiplier) ^ (uint) val2);
                hash = ((hash * kHashMultiplier) ^ (uint) val3);
                hash = ((hash * kHashMultiplier) ^ (uint) val4);
                hash = ((hash * kHashMultiplier) ^ (uint) val5);

                return (int) hash;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Combine(int val1, int val2, int val3, int val4, int val5, int val6)
        {
            unchecked
            {
                uint hash = (uint) kHashInitialValue;

                hash = ((hash * kHashMultiplier) ^ (uint) val1);
                hash = ((hash * kHashMultiplier) ^ (uint) val2);
                hash = ((hash * kHashMultiplier) ^ (uint) val3);
                hash = ((hash * kHashMultiplier) ^ (uint) val4);
                hash = ((hash * kHashMultiplier) ^ (uint) val5);
                hash = ((hash * kHashMultiplier) ^ (uint) val6);

                return (int) hash;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Combine(int val1, int val2, int val3, int val4, int val5, int val6, int val7)
        {
            unchecked
            {
                uint hash = (uint) kHashInitialValue;

                hash = ((hash * kHashMultiplier) ^ (uint) val1);
                hash = ((hash * kHashMultiplier) ^ (uint) val2);
                hash = ((hash * kHashMultiplier) ^ (uint) val3);
                hash = ((hash * kHashMultiplier) ^ (uint) val4);
                hash = ((hash * kHashMultiplier) ^ (uint) val5);
                hash = ((hash * kHashMultiplier) ^ (uint) val6);
                hash = ((hash * kHashMultiplier) ^ (uint) val7);

                return (int) hash;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Combine(int val1, int val2, int val3, int val4, int val5, int val6, int val7, int val8)
        {
            unchecked
            {
                uint hash = (uint) kHashInitialValue;

                hash = ((hash * kHashMultiplier) ^ (uint) val1);
                hash = ((hash * kHashMultiplier) ^ (uint) val2);
                hash = ((hash * kHashMultiplier) ^ (uint) val3);
                hash = ((hash * kHashMultiplier) ^ (uint) val4);
                hash = ((hash * kHashMultiplier) ^ (uint) val5);
                hash = ((hash * kHashMultiplier) ^ (uint) val6);
                hash = ((hash * kHashMultiplier) ^ (uint) val7);
                hash = ((hash * kHashMultiplier) ^ (uint) val8);

                return (int) hash;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Combine(int val1, int val2, int val3, int val4, int val5, int val6, int val7, int val8, int val9)
        {
            unchecked
            {
                uint hash = (uint) kHashInitialValue;

                hash = ((hash * kHashMultiplier) ^ (uint) val1);
                hash = ((hash * kHashMultiplier) ^ (uint) val2);
                hash = ((hash * kHashMultiplier) ^ (uint) val3);
                hash = ((hash * kHashMultiplier) ^ (uint) val4);

                hash = ((hash * kHashMultiplier) ^ (uint) val5);
                hash = ((hash * kHashMultiplier) ^ (uint) val6);
                hash = ((hash * kHashMultiplier) ^ (uint) val7);
                hash = ((hash * kHashMultiplier) ^ (uint) val8);
                hash = ((hash * kHashMultiplier) ^ (uint) val9);

                return (int) hash;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Combine(int val1, int val2, int val3, int val4, int val5, int val6, int val7, int val8, int val9, int val10)
        {
            unchecked
            {
                uint hash = (uint) kHashInitialValue;

                hash = ((hash * kHashMultiplier) ^ (uint) val1);
                hash = ((hash * kHashMultiplier) ^ (uint) val2);
                hash = ((hash * kHashMultiplier) ^ (uint) val3);
                hash = ((hash * kHashMultiplier) ^ (uint) val4);

                hash = ((hash * kHashMultiplier) ^ (uint) val5);
                hash = ((hash * kHashMultiplier) ^ (uint) val6);
                hash = ((hash * kHashMultiplier) ^ (uint) val7);
                hash = ((hash * kHashMultiplier) ^ (uint) val8);

                hash = ((hash * kHashMultiplier) ^ (uint) val9);
                hash = ((hash * kHashMultiplier) ^ (uint) val10);

                return (int) hash;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Combine(int val1, int val2, int val3, int val4, int val5, int val6, int val7, int val8, int val9, int val10, int val11)
        {
            unchecked
            {
                uint hash = (uint) kHashInitialValue;

                hash = ((hash * kHashMultiplier) ^ (uint) val1);
                hash = ((hash * kHashMultiplier) ^ (uint) val2);
                hash = ((hash * kHashMultiplier) ^ (uint) val3);
                hash = ((hash * kHashMultiplier) ^ (uint) val4);

                hash = ((hash * kHashMultiplier) ^ (uint) val5);
                hash = ((hash * kHashMultiplier) ^ (uint) val6);
                hash = ((hash * kHashMultiplier) ^ (uint) val7);
                hash = ((hash * kHashMultiplier) ^ (uint) val8);

                hash = ((hash * kHashMultiplier) ^ (uint) val9);
                hash = ((hash * kHashMultiplier) ^ (uint) val10);
                hash = ((hash * kHashMultiplier) ^ (uint) val11);

                return (int) hash;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Combine(int val1, int val2, int val3, int val4, int val5, int val6, int val7, int val8, int val9, int val10, int val11, int val12)
        {
            unchecked
            {
                uint hash = (uint) kHashInitialValue;

                hash = ((hash * kHashMultiplier) ^ (uint) val1);
                hash = ((hash * kHashMultiplier) ^ (uint) val2);
                hash = ((hash * kHashMultiplier) ^ (uint) val3);
                hash = ((hash * kHashMultiplier) ^ (uint) val4);

                hash = ((hash * kHashMultiplier) ^ (uint) val5);
                hash = ((hash * kHashMultiplier) ^ (uint) val6);
                hash = ((hash * kHashMultiplier) ^ (uint) val7);
                hash = ((hash * kHashMultiplier) ^ (uint) val8);

                hash = ((hash * kHashMultiplier) ^ (uint) val9);
                hash = ((hash * kHashMultiplier) ^ (uint) val10);
                hash = ((hash * kHashMultiplier) ^ (uint) val11);
                hash = ((hash * kHashMultiplier) ^ (uint) val12);

                return (int) hash;
            }
        }

        /// <summary>
        /// Loops the same fold over the array; an empty array returns kHashInitialValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Combine(int[] vals)
        {
            unchecked
            {
                uint hash = (uint) kHashInitialValue;

                for (int i = 0; i < vals.Length; i++)
                {
                    hash = ((hash * kHashMultiplier) ^ (uint) vals[i]);
                }

                return (int) hash;
            }
        }
    }
}
