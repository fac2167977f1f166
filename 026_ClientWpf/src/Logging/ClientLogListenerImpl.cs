/*
 * Collects log messages in memory under a mutex and moves them in batches to an observable
 * collection on the WPF dispatcher thread, and can also write a trace file. Each Write override
 * feeds WriteToBuffer, which appends to a private list. DumpBuffer later empties that list on a
 * background task and hands the batch to the UI thread, so entries show up only after DumpBuffer
 * is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Client.Wpf.Helpers;
using Portable.Logger;
using Portable.Logger.Interfaces;

namespace Client.Wpf.Logging
{
    internal class ClientLogListenerImpl : LogListener, IDisposable
    {
        private readonly Mutex _guard = new Mutex();
        private readonly List<LogEntry> _buffer = new List<LogEntry>();

        /// <summary>
        /// The base filter uses the environment level, and Unknown becomes Info.
        /// </summary>
        public ClientLogListenerImpl(bool enableFileLog) : base(new LogLevelFilter(CreateLogLevel()))
        {
            LogEntries = new ObservableRangeCollection<LogEntry>();

            Log.AddListener(this);

            if (enableFileLog)
            {
                try
                {
                    // The previous run's trace is kept as a single .bak copy. An older .bak is
                    // deleted first, because File.Move fails when the target already exists.
                    var fn = Path.Combine(Path.GetTempPath(), "client-trace.log");
                    var fn0 = fn + ".bak";

                    if (File.Exists(fn0)) File.Delete(fn0);
                    if (File.Exists(fn)) File.Move(fn, fn0);

                    // The file listener filters at Trace on its own, whatever this listener's
                    // level is. Any IO error here is only traced, and the in-memory buffer keeps
                    // working.
                    Log.AddListener(new ClientFileLog(fn, new LogLevelFilter(LogLevel.Trace)));
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex);
                }
            }
        }

        private static LogLevel CreateLogLevel()
        {
            var clientLogLevel = ClientLogListener.GetClientLogLevel();
            return clientLogLevel == LogLevel.Unknown ? LogLevel.Info : clientLogLevel;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Log.RemoveListener(this);
        }

        public ObservableRangeCollection<LogEntry> LogEntries { get; private set; }

        #endregion IDisposable Members

        private void WriteToBuffer(LogLevel level, object item)
        {
            _guard.WaitOne();

            try
            {
                var message = item.ToString();
                // Messages whose text contains this path are dropped before they reach the buffer.
                if (message.Contains("api/state/downloads"))
                {
                    return;
                }
                var entry = new LogEntry { DateTime = DateTime.Now, Level = level, Message = message };

                _buffer.Add(entry);
            }
            finally
            {
                _guard.ReleaseMutex();
            }
        }

        protected override void WriteInfo(object item)
        {
            WriteToBuffer(LogLevel.Info, item);
        }

        protected override void WriteError(object item)
        {
            WriteToBuffer(LogLevel.Error, item);
        }

        protected override void WriteDebug(object item)
        {
            WriteToBuffer(LogLevel.Debug, item);
        }

        protected override void WriteTrace(object item)
        {
            WriteToBuffer(LogLevel.Trace, item);
        }

        internal void Init()
        {

        }

        public void DumpBuffer()
        {
            Task.Factory.StartNew
            (
                () =>
                {
                    var entries = new List<LogEntry>();

                    // The list is swapped out while the mutex is held, so writers wait only for
                    // the copy and never while the UI thread adds entries.
                    _guard.WaitOne();

                    try
                    {
                        entries.AddRange(_buffer);
                        _buffer.Clear();
                    }
                    finally
                    {
                        _guard.ReleaseMutex();
                    }

                    Application.Current.Dispatcher.Invoke((Action)delegate
                    {
                        LogEntries.AddRange(entries, false);
                    });
                }
            );
        }
    }
}
