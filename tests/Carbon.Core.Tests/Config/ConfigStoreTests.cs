/*
 * Covers ConfigStore. Values may be set before their var is registered, and each typed var parses
 * its own text. Keys can be queried by prefix, copied onto an object's fields, and reset to
 * defaults, and a command-line parser feeds the same store. Values for keys with no registered var
 * are still kept as plain entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using Xunit;

namespace Carbon.Core.Tests.Config
{
    public class ConfigStoreTests
    {
        public enum Quality { Low, High }

        /// <summary>
        /// Field names match the part of each key after the prefix passed to ApplyToObject.
        /// </summary>
        public class GraphicsSettings { public int width; public Quality quality; }

        [Fact]
        public void StoreRegistersTypedVarsAndAppliesEarlyValues()
        {
            var store = new ConfigStore();
            // Set before any var exists. Registering width later applies it, so width reads 1920
            // instead of its default 800.
            store.TrySetValue("gfx.width", "1920");
            var width = new ConfigIntVar("gfx", "width", 800, 4096, "Screen width");
            var vsync = new ConfigBoolVar("gfx", "vsync", true, "Vertical sync");
            var gamma = new ConfigFloatVar("gfx", "gamma", 1.0f, 3.0f, null);
            var scale = new ConfigRealVar("gfx", "scale", Real.FromInt(1), Real.FromInt(4), null);
            var name = new ConfigStringVar("player", "name", "anon", null);
            var quality = new ConfigEnumVar<Quality>("gfx", "quality", Quality.Low, null);
            foreach (IConfigVar configVar in new IConfigVar[] { width, vsync, gamma, scale, name, quality })
                store.Register(configVar);

            Assert.Equal(1920, width.Value);
            Assert.Equal(1920, store.GetInt("gfx.width"));
            Assert.False(width.IsValueDefault());

            Assert.True(store.TrySetValue("gfx.vsync", "false"));
            store.TrySetValue("gfx.gamma", "2.5");
            store.TrySetValue("gfx.scale", "1.5");
            store.TrySetValue("player.name", "ada");
            // The lowercase "high" still parses to Quality.High.
            store.TrySetValue("gfx.quality", "high");
            Assert.False(vsync.Value);
            Assert.False(store.GetBool("gfx.vsync", true));
            Assert.Equal(2.5f, store.GetFloat("gfx.gamma"));
            // 1.5 is compared with 3/2, built by dividing two whole Real values.
            Assert.Equal(Real.FromInt(3) / Real.FromInt(2), scale.Value);
            Assert.Equal("ada", store.GetValue("player.name"));
            Assert.Equal(Quality.High, store.GetEnum<Quality>("gfx.quality"));
            Assert.Equal("Screen width", store.GetDescription("gfx.width"));
            Assert.Same(width, store.GetVar("gfx.width"));

            // The unregistered key still appears among the prefix matches, making six gfx entries.
            // GetDebugVarInfo counts only the six registered vars.
            store.TrySetValue("gfx.unregistered", "7");
            var matching = new Dictionary<string, string>();
            store.GetMatchingEntries("gfx.", matching);
            // The keys are sorted so the check does not depend on dictionary order.
            Assert.Equal(new[] { "gfx.gamma", "gfx.quality", "gfx.scale", "gfx.unregistered", "gfx.vsync", "gfx.width" },
                new SortedSet<string>(matching.Keys));
            var matchingVars = new Collection<IConfigVar>();
            store.GetMatchingConfigVars("player.", matchingVars);
            Assert.Single(matchingVars);
            var debugInfo = new Collection<ConfigVarDebugInfo>();
            store.GetDebugVarInfo(debugInfo);
            Assert.Equal(6, debugInfo.Count);

            var settings = new GraphicsSettings();
            // The prefix is stripped before matching, so gfx.width lands on the width field and
            // gfx.quality on quality.
            store.ApplyToObject(settings, "gfx.");
            Assert.Equal(1920, settings.width);
            Assert.Equal(Quality.High, settings.quality);

            // Registered vars go back to their defaults: width to 800, vsync to true, name to
            // anon.
            store.ClearToDefaults();
            Assert.Equal(800, store.GetInt("gfx.width"));
            Assert.True(vsync.Value);
            Assert.Equal("anon", name.Value);
            Assert.True(quality.IsValueDefault());
        }

        [Fact]
        public void ChangeEventReachesItsSubscriber()
        {
            var width = new ConfigIntVar("gfx", "width", 800, 4096, null);
            var calls = 0;
            width.ConfigValueChangedEvent += () => calls++;
            width.SetValue("1024");
            width.ClearToDefault();
            // SetValue and ClearToDefault each raise the event, giving 2 calls.
            Assert.Equal(2, calls);
        }

        [Fact]
        public void RealVarWritesInvariantText()
        {
            var previous = CultureInfo.CurrentCulture;
            // This culture uses a comma as its decimal separator, but the expected text uses a
            // dot, so the formatting must not follow the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var small = new ConfigRealVar("gfx", "small", Real.FromInt(3) / Real.FromInt(2), Real.FromInt(8), null);
                var large = new ConfigRealVar("gfx", "large", Real.FromInt(10000000), Real.FromInt(20000000), null);
                // The digit counts differ by magnitude: 1.5 prints with 8 fractional digits, while
                // 10000000 prints with 4.
                Assert.Equal("1.50000000", small.GetValueAsString());
                Assert.Equal("10000000.0000", large.GetDefaultValueAsString());
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }

        [Fact]
        public void CommandLineSetsKeysFlagsAndNegations()
        {
            var store = new ConfigStore();
            var vsync = new ConfigBoolVar("gfx", "vsync", true, null);
            store.Register(vsync);
            // The first argument is taken as the program path and is not stored as a key.
            new ConfigStoreCommandLineParser(store).ParseCommandLineArgs(
                new[] { "game.exe", "-gfx.width=800", "--fullscreen", "-nogfx.vsync", "-noaudio", "-arg=a=b" });

            Assert.Equal(800, store.GetInt("gfx.width"));
            // A double-dash flag is stored as true. A -no prefix on a registered key sets it
            // false, but -noaudio, with no registered audio var, is kept as its own true flag.
            // Only the first = splits key from value, so arg gets a=b.
            Assert.True(store.GetBool("fullscreen"));
            Assert.False(vsync.Value);
            Assert.True(store.GetBool("noaudio"));
            Assert.Equal("a=b", store.GetValue("arg"));
            Assert.False(store.HasKey("game.exe"));
        }
    }
}
