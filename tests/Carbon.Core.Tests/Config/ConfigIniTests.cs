/*
 * Round-trips configuration through INI text. The loader turns [section] headers and key=value
 * lines into dotted keys, and the writer serializes the store either to a TextWriter or to the
 * user config file in a directory. A freshly loaded store must then read back the same values.
 */
using System.IO;
using Xunit;

namespace Carbon.Core.Tests.Config
{
    public class ConfigIniTests
    {
        [Fact]
        public void IniLoadsIntoTheStoreAndWritesItBack()
        {
            var store = new ConfigStore();
            // The nested header [gfx.hud] turns scale into the three-part key gfx.hud.scale.
            new ConfigINIFileLoader(store).LoadConfig(new StringReader("[gfx]\nwidth=800\n[gfx.hud]\nscale=2\n"));
            Assert.Equal(800, store.GetInt("gfx.width"));
            Assert.Equal(2, store.GetInt("gfx.hud.scale"));

            var width = new ConfigIntVar("gfx", "width", 640, 4096, null);
            // The var is registered after the value was loaded, so it takes the stored 800 instead
            // of its default 640.
            store.Register(width);
            Assert.Equal(800, width.Value);

            var text = new StringWriter();
            new ConfigINIFileWriter(store).WriteTo(text);
            var reloaded = new ConfigStore();
            new ConfigINIFileLoader(reloaded).LoadConfig(new StringReader(text.ToString()));
            Assert.Equal(800, reloaded.GetInt("gfx.width"));
            Assert.Equal(2, reloaded.GetInt("gfx.hud.scale"));
        }

        [Fact]
        public void WriterKeepsOnlyChangedValuesWhenAskedAndWritesTheUserFile()
        {
            var store = new ConfigStore();
            store.Register(new ConfigIntVar("gfx", "width", 640, 4096, null));
            store.Register(new ConfigBoolVar("gfx", "vsync", true, null));
            store.TrySetValue("gfx.width", "800");

            var text = new StringWriter();
            // With SerializeNonDefaultOnly, vsync is left out because it is still at its default
            // true, and only width=800 is written. Carriage returns are stripped so the comparison
            // holds with either line ending.
            new ConfigINIFileWriter(store, ConfigWriterOptions.SerializeNonDefaultOnly).WriteTo(text);
            Assert.Equal("[gfx]\nwidth=800\n", text.ToString().Replace("\r", ""));

            var directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            try
            {
                // Writing to a directory produces the file named by kUserConfigIni inside it.
                new ConfigINIFileWriter(store).WriteTo(directory);
                var file = Path.Combine(directory, ConfigINIFileWriter.kUserConfigIni);
                var reloaded = new ConfigStore();
                new ConfigINIFileLoader(reloaded).LoadConfig(file);
                Assert.Equal(800, reloaded.GetInt("gfx.width"));
                // Without the option, the default vsync value is written too and reads back as
                // true.
                Assert.True(reloaded.GetBool("gfx.vsync"));
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }
    }
}
