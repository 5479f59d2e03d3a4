// Logger: plain runtime, warning and error log of the Utility code, written to the console.
using System;
using Carbon.Core.Utility.Logging;

namespace Carbon.Core.Utility
{
    public static class Logger
    {
        public static void LogError(string message)
        {
            Log.Error(message);
        }

        public static void LogWarning(Log.Channel channel, string format, params object[] args)
        {
            Log.Info("Warning: " + string.Format(format, args), channel);
        }

        public static void RuntimeLog(string message)
        {
            Log.Info(message, Log.Channel.Default);
        }
    }
}
