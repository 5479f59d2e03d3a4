// CarbonLogger: warning and error log by area, written to the console.
using System;

namespace Carbon.Core.Debugger
{
    public enum CarbonLogGroup
    {
        AppFlow,
        Timer,
    }

    public static class CarbonLogger
    {
        public static void LogWarning(CarbonLogGroup group, string message)
        {
            Console.WriteLine("[{0}] Warning: {1}", group, message);
        }

        public static void LogError(CarbonLogGroup group, string message)
        {
            Console.Error.WriteLine("[{0}] Error: {1}", group, message);
        }
    }
}
