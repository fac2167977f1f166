/*
 * Keeps a static listener list guarded by a lock, formats each message once, and hands it to a
 * snapshot of the listeners. Every level method goes through Write, and Instance wraps the level
 * methods as an ILogService for code that takes the interface.
 */
using System;
using System.Collections.Generic;
using Portable.Logger.Interfaces;

namespace Portable.Logger
{
    /// <summary>
    /// The shared log: formats each message and hands it to every registered listener.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Locked on itself for every add, remove and read.
        /// </summary>
        private static readonly List<LogListener> Listeners = new List<LogListener>();

        public static ILogService Instance { get; } = new LogService();

        public static void AddListener(LogListener listener)
        {
            lock (Listeners)
            {
                Listeners.Add(listener);
            }
        }

        public static void RemoveListener(LogListener listener)
        {
            lock (Listeners)
            {
                Listeners.Remove(listener);
            }
        }

        public static void Trace(string format, params object[] args)
        {
            Write(LogLevel.Trace, format, args);
        }

        public static void Debug(string format, params object[] args)
        {
            Write(LogLevel.Debug, format, args);
        }

        public static void Info(string format, params object[] args)
        {
            Write(LogLevel.Info, format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write(LogLevel.Error, format, args);
        }

        private static void Write(LogLevel level, string format, object[] args)
        {
            LogListener[] listeners;
            lock (Listeners)
            {
                // With no listeners, the message is not even formatted.
                if (Listeners.Count == 0)
                {
                    return;
                }
                // A copy, so listeners run outside the lock and can add or remove listeners
                // without affecting this write.
                listeners = Listeners.ToArray();
            }
            string message;
            try
            {
                // Without arguments the text is used as is, so braces in it are harmless. A format
                // that does not fit its arguments, e.g. "{0} of {1}" with one argument, falls back
                // to the raw format.
                message = args == null || args.Length == 0 ? format : string.Format(format, args);
            }
            catch (FormatException)
            {
                message = format;
            }
            foreach (var listener in listeners)
            {
                listener.Write(level, message);
            }
        }

        /// <summary>
        /// Forwards each call to the static method of the same level.
        /// </summary>
        private class LogService : ILogService
        {
            public void Trace(string format, params object[] args) { Log.Trace(format, args); }
            public void Debug(string format, params object[] args) { Log.Debug(format, args); }
            public void Info(string format, params object[] args) { Log.Info(format, args); }
            public void Error(string format, params object[] args) { Log.Error(format, args); }
        }
    }
}
