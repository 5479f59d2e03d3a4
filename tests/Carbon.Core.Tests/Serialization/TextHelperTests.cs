/*
 * Checks exact decimal output for doubles, backslash escaping and unescaping, conversion of
 * written backslash-n sequences to CRLF, and case-insensitive key lookup.
 */
using System.Collections.Generic;
using Xunit;

namespace Carbon.Core.Tests.Serialization
{
    public class TextHelperTests
    {
        /// <summary>
        /// 1e20 must print in full with no exponent, and 0.0078125 is 2 to the power -7, which is
        /// exactly representable.
        /// </summary>
        [Theory]
        [InlineData(3.0, "3")]
        [InlineData(0.5, "0.5")]
        [InlineData(1e20, "100000000000000000000")]
        [InlineData(-123.25, "-123.25")]
        [InlineData(0.0078125, "0.0078125")]
        public void DoubleConverterGivesTheExactDecimal(double value, string expected)
        {
            Assert.Equal(expected, DoubleConverter.ToExactString(value));
        }

        [Fact]
        public void EscapeAndUnEscapeRoundTrip()
        {
            const string text = "a\nb\\c>d\r\\\\";
            // Newline, carriage return, backslash and '>' each gain a leading backslash, so the
            // two trailing backslashes become four.
            Assert.Equal("a\\nb\\\\c\\>d\\r\\\\\\\\", EscapeCharacterHelper.Escape(text));
            Assert.Equal(text, EscapeCharacterHelper.UnEscape(EscapeCharacterHelper.Escape(text), out _));
            Assert.Equal("plain", EscapeCharacterHelper.UnEscape("plain", out _));
        }

        [Fact]
        public void UnEscapeKeepsTheRestAfterAnUnknownEscape()
        {
            // An unknown escape keeps only its character, and validated receives the same result.
            Assert.Equal("axbc", EscapeCharacterHelper.UnEscape("a\\xbc", out var validated));
            Assert.Equal("axbc", validated);
            // A lone trailing backslash is kept as is.
            Assert.Equal("a\nb\\", EscapeCharacterHelper.UnEscape("a\\nb\\", out _));
        }

        [Fact]
        public void ConvertUnixLineEndingsKeepsOtherBackslashes()
        {
            Assert.Equal("a\r\nb\\x", EscapeCharacterHelper.ConvertUnixLineEndings("a\\nb\\x"));
            // Only backslash-n changes; a doubled backslash and a trailing one stay unchanged.
            Assert.Equal("a\\\\b\\", EscapeCharacterHelper.ConvertUnixLineEndings("a\\\\b\\"));
        }

        [Fact]
        public void CaseInsensitiveComparerMatchesKeysOfAnyCase()
        {
            var map = new Dictionary<string, int>(CaseInsensitiveStringComparer.Comparer) { { "Key", 1 } };
            Assert.Equal(1, map["kEY"]);
        }
    }
}
