/*
 * Converts between raw text and a backslash-escaped form. Escape writes a backslash, '>', a
 * newline or a carriage return as a backslash plus one character, and UnEscape maps those pairs
 * back, so UnEscape(Escape(s)) returns s. ConvertUnixLineEndings turns the two-character sequence
 * backslash then n into a CR LF pair, reusing one static StringBuilder across calls.
 */
using System.Runtime.CompilerServices;
using System.Text;

namespace Carbon.Core
{
    public static class EscapeCharacterHelper
    {
        private const int kDefaultStringBuilderLength = 256;

        /// <summary>
        /// Shared by every ConvertUnixLineEndings call and cleared at the start of each. Its
        /// ToString result is a new string, so reusing the builder doesn't change earlier results.
        /// </summary>
        private static StringBuilder sStringBuilder;

        // Method that is specialized for converting Unix linefeed endings into C# ones.
        // MUCH faster iterating through string checking for EscapeCharacterHelper.CharsForEscape.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ConvertUnixLineEndings(string input)
        {
            // Text with no backslash is returned as the same instance, without touching the
            // builder.
            if (input.IndexOf('\\') < 0)
                return input;

            var length = input.Length;
            if (sStringBuilder == null)
                sStringBuilder = new StringBuilder(length);
            else
                sStringBuilder.Clear();

            sStringBuilder.EnsureCapacity(length);

            var lastCharBackSlash = false;

            // Each backslash is held back by one character: if 'n' follows, the pair becomes CR
            // LF, and otherwise the backslash is written as is. So a, backslash, n, b becomes a,
            // CR, LF, b. Two backslashes before n give one backslash then CR LF, because the
            // second backslash starts its own pair.
            for (var i = 0; i < input.Length; i++)
            {
                var character = input[i];

                // A backslash that starts no "\n" stays.
                if (lastCharBackSlash && character != 'n')
                    sStringBuilder.Append('\\');

                if (character == '\\')
                    lastCharBackSlash = true;
                else if (character == 'n' && lastCharBackSlash)
                {
                    sStringBuilder.Append('\r');
                    sStringBuilder.Append('\n');
                    lastCharBackSlash = false;
                }
                else
                {
                    sStringBuilder.Append(character);
                    lastCharBackSlash = false;
                }
            }

            // A trailing backslash stays too.
            if (lastCharBackSlash)
                sStringBuilder.Append('\\');

            return sStringBuilder.ToString();
        }

        // Note: This is heavily optimized for strings that don't have escaped characters.
        //       For strings that have escape characters it both ends up doing more allocations and more character iterations.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string UnEscape(string input, out string validatedString)
        {
            if (string.IsNullOrEmpty(input))
            {
                validatedString = input;
                return input;
            }

            // The first pass counts escaped characters, each character right after an unescaped
            // backslash shortening the result by one. For example, a, backslash, n, b has length 4
            // and unescapes to 3 characters, and two backslashes become one.
            var charEscaped = false;

            var escapedLength = 0;

            var length = input.Length;
            foreach (var c in input)
            {
                if (charEscaped)
                {
                    length--;
                    escapedLength++;
                    charEscaped = false;
                }
                else if (c == '\\')
                {
                    charEscaped = true;
                }
            }

            // With no escapes the input is returned as is and nothing is allocated. Otherwise a
            // string of the final length is made only to get a char array of that size.
            var output = escapedLength > 0 ? new string(' ', length) : input;

            if (escapedLength > 0)
            {
                char[] chars = output.ToCharArray();

                charEscaped = false;
                var dest = 0;

                foreach (var c in input)
                {
                    if (charEscaped)
                    {
                        char unescaped;
                        switch (c)
                        {
                            case '\\':
                                unescaped = '\\';
                                break;
                            case 'n':
                                unescaped = '\n';
                                break;
                            case 'r':
                                unescaped = '\r';
                                break;
                            default:
                                // '>' and any other escaped char stand for themselves.
                                unescaped = c;
                                break;
                        }

                        // The pair's backslash wrote nothing, so each escaped pair fills exactly
                        // one slot.
                        chars[dest++] = unescaped;
                        charEscaped = false;
                    }
                    else if (c == '\\')
                    {
                        charEscaped = true;
                        continue;
                    }
                    else
                    {
                        chars[dest++] = c;
                    }
                }

                // A trailing backslash escapes nothing and stays, as it does in text without escapes.
                if (charEscaped)
                    chars[dest] = '\\';

                output = new string(chars);
            }

            // validatedString always equals the returned string.
            validatedString = output;

            return output;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Escape(string input)
        {
            StringBuilder builder = null;
            for (var i = 0; i < input.Length; i++)
            {
                var c = input[i];
                char? escapedChar;
                switch (c)
                {
                    case '\\':
                        escapedChar = '\\';
                        break;
                    case '>':
                        escapedChar = '>';
                        break;
                    case '\n':
                        escapedChar = 'n';
                        break;
                    case '\r':
                        escapedChar = 'r';
                        break;
                    default:
                        escapedChar = null;
                        break;
                }

                if (escapedChar == null)
                {
                    builder?.Append(c);
                    continue;
                }
                // The builder is created only at the first character that needs escaping, seeded
                // with the characters before it. A capacity of twice the input length covers the
                // worst case, since each character grows to at most two.
                if (builder == null)
                    builder = new StringBuilder(input, 0, i, input.Length * 2);

                builder.Append('\\').Append(escapedChar.Value);
            }

            // Text that needs no escapes comes back as the same instance.
            return builder != null ? builder.ToString() : input;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static EscapeCharacterHelper()
        {
            sStringBuilder = new StringBuilder(kDefaultStringBuilderLength);
        }
    }
}
