// CheckedAddExtensions: a dictionary Add that names the duplicate key when it throws.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.ExtensionMethods
{
    public static class CheckedAddExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckedAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key))
                Exceptions.BadOperation("key already added: " + key);

            dictionary.Add(key, value);
        }
    }
}
