using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    internal static class ThrowHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ThrowNotImplementedException()
        {
            throw new NotImplementedException();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ThrowKeyNotFoundException()
        {
            throw new Collections.KeyNotFoundException();
        }
    }
}
