/*
 * Clamps any comparable value into [min, max], testing max first, so when min exceeds max a value
 * above max yields max.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Generic
{
    public static class GenericMath
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T Clamp<T>(T value, T min, T max) where T : System.IComparable<T>
        {
            return value.CompareTo(max) > 0 ? max : (value.CompareTo(min) < 0 ? min : value);
        }    
    }
}
