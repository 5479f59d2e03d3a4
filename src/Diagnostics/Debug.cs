// Debug: warnings and errors of the debug build, written to the console; NotImplemented is a warning, as its callers carry on.
using System;

namespace Carbon.Core.Debugging
{
    public static class Debug
    {
        public static void Warning(string message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogWarning(string message)
        {
            Warning(message);
        }

        public static void Error(params string[] messages)
        {
            Console.Error.WriteLine("Error: " + string.Join(Environment.NewLine, messages));
        }

        public static void NotImplemented(string message)
        {
            Warning("Not implemented: " + message);
        }
    }
}
