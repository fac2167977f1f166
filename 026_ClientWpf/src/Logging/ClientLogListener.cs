/*
 * Reads the client log level from an environment variable and holds one shared listener instance,
 * which enables file logging only when that level is Trace.
 */
using System;
using Portable.Logger;
using Portable.Logger.Interfaces;

namespace Client.Wpf.Logging
{
    internal static class ClientLogListener
    {
        public static LogLevel GetClientLogLevel()
        {
            var name = "lordarel".ToUpper() + "_CLIENT_LOG";
            var clientLog = Environment.GetEnvironmentVariable(name);

            // An unset variable gives Unknown, while a set but unrecognised value such as
            // "verbose" falls back to Info. Matching ignores case.
            if (clientLog == null) return LogLevel.Unknown;

            clientLog = clientLog.ToLower();

            switch (clientLog)
            {
                case "debug": return LogLevel.Debug;
                case "info": return LogLevel.Info;
                case "warning": return LogLevel.Warning;
                case "error": return LogLevel.Error;
                case "trace": return LogLevel.Trace;
                default: return LogLevel.Info;
            }
        }

        public static readonly ClientLogListenerImpl Instance = new ClientLogListenerImpl(GetClientLogLevel() == LogLevel.Trace);
    }

    public class LogEntry : PropertyChangedBase
    {
        public DateTime DateTime { get; set; }
        public LogLevel Level { get; set; }
        public string Message { get; set; }
    }
}
