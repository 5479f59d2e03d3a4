/*
 * Converts between bytes or UTF-8 text and Base64 strings in two alphabets. The standard alphabet
 * goes through System.Convert. The URL-safe form strips '=' padding and swaps '+' and '/' for '-'
 * and '_'. The URL decoders undo the swaps and restore padding before calling
 * Convert.FromBase64String.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Carbon.Core
{
    public static class Base64
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Encode(byte[] toEncode)
        {
            return System.Convert.ToBase64String(toEncode);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Encode(string toEncode)
        {
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(toEncode));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncodeURL(byte[] toEncode)
        {
            // Example: bytes FB FF encode as "+/8=", which becomes "-_8" after trimming and the
            // swaps.
            return System.Convert.ToBase64String(toEncode).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncodeURL(string toEncode)
        {
            return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(toEncode)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Decode(string encodedData)
        {
            return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(encodedData));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecodeURL(string encodedData)
        {
            string incoming = encodedData
                .Replace('_', '/').Replace('-', '+');
            // Replace keeps the length, so the input length picks the padding: "-_8" has length 3,
            // gets one '=', and decodes from "+/8=". A length of 1 mod 4 gets no padding, and
            // FromBase64String throws FormatException.
            switch (encodedData.Length % 4)
            {
                case 2: incoming += "=="; break;
                case 3: incoming += "="; break;
            }

            return Encoding.UTF8.GetString(Convert.FromBase64String(incoming));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] DecodeAsBytes(string encodedData)
        {
            return System.Convert.FromBase64String(encodedData);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] DecodeURLAsBytes(string encodedData)
        {
            string incoming = encodedData
                .Replace('_', '/').Replace('-', '+');
            // Same padding rule as DecodeURL, but the decoded bytes are returned without UTF-8
            // conversion.
            switch (encodedData.Length % 4)
            {
                case 2: incoming += "=="; break;
                case 3: incoming += "="; break;
            }
            
            return Convert.FromBase64String(incoming);
        }
    }
}
