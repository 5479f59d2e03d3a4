// StringHelper: seeded string hash that Name precomputes.
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public static class StringHelper
    {
        /// <summary> A hash of str that depends only on its characters and seed, so it is stable between runs. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetHashCode(int seed, string str)
        {
            unchecked
            {
                int hash = seed;
                for (int i = 0; i < str.Length; i++)
                {
                    hash = hash * 31 + str[i];
                }
                return hash;
            }
        }
    }
}
