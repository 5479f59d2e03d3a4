// Log: the project's console log with channel flags; TraceLogger and the grid code write through it.
using System;

namespace Carbon.Core.Utility.Logging
{
    public static class Log
    {
        [Flags]
        public enum Channel
        {
            Default = 1 << 0,
        }

        public static void Info(string message, Channel channel)
        {
            Console.WriteLine("[{0}] {1}", channel, message);
        }

        public static void Error(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
