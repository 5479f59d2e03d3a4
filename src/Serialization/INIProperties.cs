/*
 * Shared characters and switches for INI text. '=' splits key from value, ';' starts a comment,
 * '[' and ']' enclose a section header and '.' separates parts of a section name. The duplicate
 * flags are mutable statics that start false.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Serialization
{
    public static class INIProperties
    {
        public const char kIniKeyValueSeparator = '=';
        /// <summary>
        /// Array form of the separator, for calls such as string.Split that take a char array.
        /// </summary>
        public static readonly char[] kIniKeyValueSeparatorArray = new [] { kIniKeyValueSeparator };
        
        public const char kIniComment = ';';
        
        public const char kIniSectionHeaderStart = '[';
        public const char kIniSectionHeaderEnd   = ']';

        public const char kSectionNameSeparator = '.';
        
        public static bool sAllowDuplicateSections = false;
        
        public static bool sAllowDuplicateKeys = false;
        public static bool sOverrideDuplicateKeys = false;
    }
}
