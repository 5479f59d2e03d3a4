/*
 * Keeps named groups ("heats") of stopwatch timers in a static registry, with a Default heat
 * created when the class is first used. Each Heat maps timer names to stopwatches, and its Start
 * and Stop look the timer up by name. They throw KeyNotFoundException if the timer was never
 * added, since nothing here creates timers. The static Start and Stop forward to the Default heat.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Carbon.Core.Collections.Extensions;

namespace Carbon.Core
{
    public static class Timekeeper
    {
        public class Heat : Dictionary<string, System.Diagnostics.Stopwatch>
        {
            public string Name;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Start(string timer)
            {
                this[timer].Start();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Stop(string timer)
            {
                this[timer].Stop();
            }
        }

        private static readonly Dictionary<string, Heat> sHeats = new Dictionary<string, Heat>();
        /// <summary>
        /// Declared after sHeats because static initialisers run in textual order, so sHeats
        /// already exists when AddHeat runs. Swapping the two lines would make AddHeat see null.
        /// </summary>
        public static readonly Heat DefaultHeat = AddHeat("Default");


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Heat AddHeat(string name)
        {
            // An existing name returns the stored heat, so AddHeat("Default") gives back
            // DefaultHeat rather than replacing it.
            if (sHeats.ContainsKey(name))
            {
                return sHeats[name];
            }

            var heat = new Heat() { Name = name };

            return sHeats[name] = heat;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveHeat(string name)
        {
            // Removing "Default" drops it from Heats, but DefaultHeat and the static Start and
            // Stop keep using the same object.
            sHeats.Remove(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveHeat(Heat heat)
        {
            sHeats.Remove(heat.Name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearHeat(string name)
        {
            if (!sHeats.ContainsKey(name))
            {
                return;
            }

            // Empties the heat's timers while the heat stays registered.
            sHeats[name].Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearHeats()
        {
            // Unregisters every heat, Default included.
            sHeats.Clear();
        }

        public static DictionaryExtensions.ValueIterator<string, Heat> Heats
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            {
                return sHeats.Values();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Start(string timer)
        {
            DefaultHeat.Start(timer);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Stop(string timer)
        {
            DefaultHeat.Stop(timer);
        }
    }
}
