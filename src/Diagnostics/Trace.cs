// Trace: runs a piece of work and traces its message around it.
using System;

namespace Carbon.Core
{
    public static class Trace
    {
        public static T Log<T>(string message, Func<T> body, int debugLevel = 0)
        {
            System.Diagnostics.Trace.WriteLine(message);
            return body();
        }
    }
}
