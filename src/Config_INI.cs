using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

using Carbon.Core.Serialization;

namespace Carbon.Core
{
    /// <summary>
    /// Utility for loading config strings into a ConfigStore from an ini file.
    /// </summary>
    public struct ConfigINIFileLoader
    {
        private static string kDefaultPath;

        private ConfigStore mConfigStore;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConfigINIFileLoader(ConfigStore configStore)
        {
            mConfigStore = configStore;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadConfig(string configFilePath = null) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadConfig(TextReader reader) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PushData(INIData data) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ConfigINIFileLoader()
        {
            kDefaultPath = Path<HostPathSystem>.HostPath / Names.kUserConfigIni;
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
        public void WriteTo(Path<HostPathSystem> persistenceDir) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteTo(string persistenceDir) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteTo(TextWriter writer) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadFromConfigStore(Dictionary<string, string> keysToValues) { }
    }
}
