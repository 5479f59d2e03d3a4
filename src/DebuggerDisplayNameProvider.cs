/*
 * Keeps a per-type table of formatting delegates and turns a value into display text through it.
 * GetName wraps the value in NameProvider, whose ToString looks up a delegate registered under
 * exactly typeof(T). It returns that delegate's result, or an empty string when none is
 * registered. The register and unregister calls are compiled away unless
 * FEATURE_DEBUG_DEBUGGER_DISPLAY_NAME_PROVIDER is defined where they are called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public static class DebuggerDisplayNameProvider
    {
        #region Local Types

        public struct NameProvider<T>
        {
            #region Constructors

            [MethodImpl(MethodImplOptions.NoInlining)]
            public NameProvider(T t)
            {
                mT = t;
            }

            #endregion

            #region Overrides

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ToString()
            {
                // Delegates are stored as object, so the type test recovers the typed delegate. A
                // provider registered for a base type does not match a derived T.
                if (sNameProviders.TryGetValue(typeof(T), out var obj) && obj is Func<T, string> func)
                {
                    return func(mT);
                }
                return string.Empty;
            }

            #endregion

            #region Member Data

            private T mT;

            #endregion
        }

        #endregion

        #region Globals

        private const int kInitialDictionarySize = 128;
        private static Dictionary<Type, object> sNameProviders;

        #endregion

        #region Static Interface

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_DEBUG_DEBUGGER_DISPLAY_NAME_PROVIDER")]
        public static void RegisterNameProvider<T>(Func<T, string> nameProvider)
        {
            // Dictionary.Add throws if T already has a provider.
            sNameProviders.Add(typeof(T), nameProvider);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_DEBUG_DEBUGGER_DISPLAY_NAME_PROVIDER")]
        public static void UnregisterNameProvider<T>(Func<T, string> nameProvider)
        {
            // Removes by type only; the delegate argument is not compared.
            sNameProviders.Remove(typeof(T));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetName<T>(T t)
        {
            return new NameProvider<T>(t).ToString();
        }

        #endregion

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        static DebuggerDisplayNameProvider()
        {
            sNameProviders = new Dictionary<Type, object>(kInitialDictionarySize);
        }

        #endregion
    }
}
