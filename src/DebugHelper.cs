// DebugHelper: asserts of the debug build only; they vanish from release builds.
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    internal static class DebugHelper
    {
        [Conditional("DEBUG")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AssertIsTrue(bool condition)
        {
            Debug.Assert(condition);
        }

        [Conditional("DEBUG")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AssertNotNull(object obj)
        {
            Debug.Assert(obj != null);
        }
    }
}
