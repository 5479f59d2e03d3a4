/*
 * Moves config values between ConfigStore and ini text. The loader reads ini text through
 * INIFormatter into INIData and pushes every key into the store with TrySetValue, so keys whose
 * vars aren't registered yet wait in the store's cache. The writer copies the store's entries and
 * can drop registered vars still at their default. It then splits each full name into a section
 * and key and writes the result through INIFormatter. The loader's default file uses the writer's
 * file name.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

using Carbon.Core.Collections;
using Carbon.Core.Serialization;

namespace Carbon.Core
{
    /// <summary>
    /// Utility for loading config strings into a ConfigStore from an ini file.
    /// </summary>
    public struct ConfigINIFileLoader
    {
        /// <summary>
        /// The host path combined with the writer's file name, set once by the static constructor.
        /// </summary>
        private static string kDefaultPath;

        private ConfigStore mConfigStore;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConfigINIFileLoader(ConfigStore configStore)
        {
            mConfigStore = configStore;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadConfig(string configFilePath = null)
        {
            // A null path falls back to the default file. A file that doesn't exist makes the
            // StreamReader constructor throw.
            using (var reader = new StreamReader(configFilePath ?? kDefaultPath))
            {
                LoadConfig(reader);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadConfig(TextReader reader)
        {
            var data = new INIData();
            // The whole text is read into INIData before any value reaches the store.
            INIFormatter.ReadFrom(reader, data);
            PushData(data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PushData(INIData data)
        {
            // A key of section [category] is the config var "category.key"; keys before any section stand alone.
            foreach (var section in data.Values)
            {
                foreach (var keyValue in section)
                {
                    var fullName = string.IsNullOrEmpty(section.SectionName)
                        ? keyValue.Key
                        : section.SectionName + INIProperties.kSectionNameSeparator + keyValue.Key;
                    // TrySetValue either updates a registered var or caches the string for a later
                    // Register.
                    mConfigStore.TrySetValue(fullName, keyValue.Value);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ConfigINIFileLoader()
        {
            kDefaultPath = Path<HostPathSystem>.HostPath / ConfigINIFileWriter.kUserConfigIni;
        }
    }

    /// <summary>
    /// Utility for writing all config variables inside the store to an ini file.
    /// </summary>
    public struct ConfigINIFileWriter
    {
        public const string kUserConfigIni = "user_config.ini";

        private readonly ConfigStore mConfigStore;

        private readonly ConfigWriterOptions mWriteOptions;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConfigINIFileWriter(
            ConfigStore configStore,
            ConfigWriterOptions writeOptions = ConfigWriterOptions.SerializeAll)
        {
            mConfigStore = configStore;

            mWriteOptions = writeOptions;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteTo(Path<HostPathSystem> persistenceDir)
        {
            WriteTo(persistenceDir.Value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteTo(string persistenceDir)
        {
            // A StreamWriter opened on a path replaces any existing file rather than appending.
            using (var writer = new StreamWriter(System.IO.Path.Combine(persistenceDir, kUserConfigIni)))
            {
                WriteTo(writer);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteTo(TextWriter writer)
        {
            var keysToValues = new Dictionary<string, string>();
            LoadFromConfigStore(keysToValues);

            // "category.key" goes to section [category] as "key", the counterpart of ConfigINIFileLoader.PushData.
            var data = new INIData();
            foreach (var keyValue in keysToValues)
            {
                // A name without '.' gets an empty category, so all such names share the one
                // section created for "".
                mConfigStore.GetCategoryAndName(keyValue.Key, out var category, out var name);
                if (!data.TryGetValue(category, out var section))
                    section = data.CreateNewSection(category);

                section.Insert(name, keyValue.Value);
            }

            INIFormatter.WriteTo(writer, data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadFromConfigStore(Dictionary<string, string> keysToValues)
        {
            // An empty prefix copies every entry, registered and cached.
            mConfigStore.GetMatchingEntries(string.Empty, keysToValues);
            // Any other option keeps every entry.
            if (mWriteOptions != ConfigWriterOptions.SerializeNonDefaultOnly)
                return;

            // Values not yet claimed by a registered var have no default, so they stay.
            var configVars = new Collection<IConfigVar>();
            mConfigStore.GetMatchingConfigVars(string.Empty, configVars);
            foreach (var configVar in configVars)
            {
                // Removes the entry by full name, the same key GetMatchingEntries used.
                if (configVar.IsValueDefault())
                    keysToValues.Remove(configVar.GetFullName());
            }
        }
    }
}
