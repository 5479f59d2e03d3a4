/*
 * Converts a double to the exact decimal value of its binary representation, with no rounding.
 * ToExactString splits the IEEE 754 bits into sign, exponent and an integer mantissa, and strips
 * trailing zero bits. It then builds the value in an ArbitraryDecimal of decimal digits: a
 * negative exponent is applied as repeated multiplication by 5 followed by a shift of the decimal
 * point, and a positive one as repeated multiplication by 2. ToString then lays the digits out
 * around the point.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public static partial class DoubleConverter
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToExactString(double d)
        {
            // Both 0.0 and -0.0 compare equal to 0.0, so negative zero also returns "0" without a
            // sign.
            if (d == 0.0)
            {
                return "0";
            }

            // Translate the double into sign, exponent and mantissa.
            long bits = BitConverter.DoubleToInt64Bits(d);
            bool negative = (bits < 0);
            // The exponent field is bits 52 to 62 and the stored mantissa is bits 0 to 51; the
            // sign is bit 63, which makes the long negative.
            int exponent = (int)((bits >> 52) & 0x7ffL);
            long mantissa = bits & 0xfffffffffffffL;

            // Subnormal numbers; exponent is effectively one higher,
            // but there's no extra normalisation bit in the mantissa
            if (exponent == 0)
            {
                exponent++;
            }
            // Normal numbers; leave exponent as it is but add extra
            // bit to the front of the mantissa
            else
            {
                mantissa = mantissa | (1L << 52);
            }

            // Bias the exponent. It's actually biased by 1023, but we're
            // treating the mantissa as m.0 rather than 0.m, so we need
            // to subtract another 52 from it.
            exponent -= 1075;

            if (mantissa == 0)
            {
                return "0";
            }

            /* Normalize */
            while ((mantissa & 1) == 0) { /*  i.e., Mantissa is even */
                // Each shift halves the mantissa and raises the exponent, keeping the value, so
                // the loop stops at an odd mantissa; for 0.5, mantissa 2^52 with exponent -53
                // becomes 1 with exponent -1.
                mantissa >>= 1;
                exponent++;
            }

            /* Construct a new decimal expansion with the mantissa */
            ArbitraryDecimal ad = new ArbitraryDecimal(mantissa);

            // If the exponent is less than 0, we need to repeatedly
            // divide by 2 - which is the equivalent of multiplying
            // by 5 and dividing by 10.
            if (exponent < 0)
            {
                for (int i = 0; i < -exponent; i++)
                {
                    // Continuing 0.5: one multiplication by 5 gives 5, and the shift by 1 makes it
                    // 5 / 10.
                    ad.MultiplyBy(5);
                }
                ad.Shift(-exponent);
            }
            // Otherwise, we need to repeatedly multiply by 2
            else
            {
                for (int i = 0; i < exponent; i++)
                {
                    // Each doubling is exact in decimal; 6.0 reduces to mantissa 3 with exponent
                    // 1, and one doubling gives 6.
                    ad.MultiplyBy(2);
                }
            }

            // Finally, return the string with an appropriate sign
            if (negative)
            {
                return "-" + ad.ToString();
            }
            else
            {
                return ad.ToString();
            }
        }


        private partial class ArbitraryDecimal
        {
            /// <summary>
            /// Decimal digits, most significant first, one value from 0 to 9 per byte.
            /// </summary>
            byte[] digits;

            // How many digits are *after* the decimal point
            int decimalPoint = 0;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal ArbitraryDecimal(long x)
            {
                string text = x.ToString(System.Globalization.CultureInfo.InvariantCulture);
                digits = new byte[text.Length];
                for (int i = 0; i < text.Length; i++)
                {
                    digits[i] = (byte)(text[i] - '0');
                }
            }

            [MethodImpl( MethodImplOptions.NoInlining )]
            internal void MultiplyBy(int amount)
            {
                // Each old digit i writes its low digit to newDigits[i+1] and its carry to
                // newDigits[i], where the next, more significant digit picks it up, so a final
                // carry can land at index 0; with amount 2 or 5 a carry is at most 4, so one cell
                // always holds it.
                byte[] newDigits = new byte[digits.Length + 1];

                for (int i = digits.Length - 1; i >= 0; i--)
                {
                    int resultDigit = (digits[i] * amount) + newDigits[i + 1];
                    newDigits[i + 1] = (byte)(resultDigit % 10);
                    newDigits[i] = (byte)(resultDigit / 10);
                }

                // Remove leading zero if we've got one
                if (newDigits[0] == 0)
                {
                    // Inefficient, but it hardly matters...
                    byte[] tmp = new byte[newDigits.Length - 1];
                    Array.Copy(newDigits, 1, tmp, 0, tmp.Length);
                    newDigits = tmp;
                }
                digits = newDigits;
            }

            /// <summary>
            /// Makes the current instance effectively a *different* arbitrary decimal
            /// holding (current / 10^amount).
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Shift(int amount)
            {
                decimalPoint += amount;
            }

            /// <summary>
            /// Cut off any leading zeroes in the number (in terms of number of significant
            /// digits). They all stand before the decimal point, so the count of digits after
            /// it stays.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Normalize()
            {
                int first = 0;
                while (first < digits.Length && digits[first] == 0)
                {
                    first++;
                }

                if (first == 0)
                {
                    return; // Nothing to do
                }
                
                if (first == digits.Length)
                {
                    // An all-zero array collapses to the single digit 0 with decimalPoint 0.
                    decimalPoint = 0;
                    digits = new byte[1];
                    return;
                }

                int newLength = digits.Length - first;
                byte[] tmp = new byte[newLength];
                Array.Copy(digits, first, tmp, 0, newLength);
                digits = tmp;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ToString()
            {
                Normalize();
                // Three layouts: with digits {1,2,3}, a decimalPoint of 5 gives "0.00123", -2
                // gives "12300", and 1 gives "12.3".
                if (decimalPoint >= digits.Length)
                {
                    StringBuilder builder = new StringBuilder(20);
                    builder.Append("0.");
                    for (int i = 0; i < decimalPoint - digits.Length; i++)
                    {
                        builder.Append("0");
                    }

                    foreach (byte b in digits)
                    {
                        builder.Append((char)('0' + b));
                    }

                    return builder.ToString();
                }
                else
                {
                    // Some digits before the decimal point
                    StringBuilder builder = new StringBuilder(20);

                    if (decimalPoint <= 0)
                    {
                        foreach (byte b in digits)
                        {
                            builder.Append((char)('0' + b));
                        }

                        builder.Append('0', -decimalPoint);
                        return builder.ToString();

                    }
                    else
                    {
                        for (int i = 0; i < digits.Length; i++)
                        {
                            // The point goes in front of digit i once exactly decimalPoint digits
                            // remain, counting that digit.
                            if ((digits.Length - i) == decimalPoint)
                            {
                                builder.Append('.');
                            }

                            builder.Append((char)('0' + digits[i]));
                        }
                        return builder.ToString();
                    }
                }
            }
        }        
    }
}
