/*
 * Turns command-line arguments that start with '-' into ConfigStore settings. "key=value" sets
 * that value, "noKey" sets an existing key to "false", and any other option sets "true"; arguments
 * without the prefix are skipped.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public struct ConfigStoreCommandLineParser
    {
        private static readonly char[] kCommandLinePrefixCharacters;
        private static readonly char[] kKeyValueSeparator;

        private const string kNegatoryPrefix = "no";

        private const string kTrueString = "true";
        private const string kFalseString = "false";

        private ConfigStore mConfigStore;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConfigStoreCommandLineParser(ConfigStore configStore)
        {
            mConfigStore = configStore;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ParseCommandLineArgs(string[] commandLineArgs = null)
        {
            if (commandLineArgs == null)
                commandLineArgs = Environment.GetCommandLineArgs();

            foreach (var arg in commandLineArgs)
            {
                if (HasOptionPrefix(arg))
                    ParseArgument(arg, mConfigStore);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseArgument(string arg, ConfigStore configStore)
        {
            // Every leading '-' is removed, so "--a.b" and "-a.b" are the same option. An argument
            // made only of dashes leaves nothing and is ignored.
            var option = arg.TrimStart(kCommandLinePrefixCharacters);
            if (option.Length == 0)
                return;

            if (HasKeyValueSeparator(option))
            {
                // Splits at the first '=' only: "a.b=x=y" sets "a.b" to "x=y", and "a.b=" sets it
                // to an empty string.
                var parts = option.Split(kKeyValueSeparator, 2);
                configStore.TrySetValue(parts[0], parts[1]);
            }
            else if (option.StartsWith(kNegatoryPrefix, StringComparison.Ordinal)
                     && configStore.HasKey(option.Substring(kNegatoryPrefix.Length)))
            {
                // The "no" form applies only when the rest of the option names a key the store
                // already holds, registered or cached. For example, "-nofoo" with no key "foo"
                // falls to the else branch and sets "nofoo" to "true".
                configStore.TrySetValue(option.Substring(kNegatoryPrefix.Length), kFalseString);
            }
            else
            {
                configStore.TrySetValue(option, kTrueString);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasKeyValueSeparator(string str)
        {
            return !string.IsNullOrEmpty(str) && str.IndexOfAny(kKeyValueSeparator) >= 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool HasOptionPrefix(string str)
        {
            return !string.IsNullOrEmpty(str) && Array.IndexOf(kCommandLinePrefixCharacters, str[0]) >= 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ConfigStoreCommandLineParser()
        {
            kCommandLinePrefixCharacters = new[] { '-' };
            kKeyValueSeparator = new[] { '=' };
        }
    }
}
