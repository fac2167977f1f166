/*
 * Writes log messages as timestamped lines appended to a single file, acting as a LogListener.
 * Each level override adds a prefix and passes the text to one locked writer. The stream opens in
 * the constructor, a StreamWriter is wrapped around it on the first write, and Dispose closes both
 * under the same lock.
 */
using System;
using System.Diagnostics;
using System.IO;
using Portable.Logger;
using Portable.Logger.Interfaces;

namespace Client.Wpf.Logging
{
    internal class ClientFileLog : LogListener, IDisposable
    {
        private readonly object _lock = new object();
        private readonly FileStream _fs;
        private StreamWriter _log;

        /// <summary>
        /// The file is opened or created with read-write sharing so other processes can read it.
        /// Seeking to the end makes new lines follow earlier content.
        /// </summary>
        public ClientFileLog(string name, ILogLevelFilter filter) : base(filter)
        {
            _fs = new FileStream(name, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            _fs.Seek(0, SeekOrigin.End);
        }

        protected void WriteToFile(object item)
        {
            lock
                (_lock)
            {
                try
                {
                    if (_log == null)
                    {
                        // The writer is built lazily, so a log that never gets a message writes no
                        // start marker. If Write routes back here on the same thread, the
                        // reentrant lock and the now non-null writer stop recursion.
                        _log = new StreamWriter(_fs);

                        Write(LogLevel.Debug, "\n\n===== FileLog Started");
                    }

                    _log.Write(DateTime.Now + " ");
                    _log.WriteLine(item);
                    _log.Flush();
                }
                catch
                    (Exception)
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                }
            }
        }

        public void Dispose()
        {
            lock
                (_lock)
            {
                try
                {
                    if (_log != null)
                    {
                        Write(LogLevel.Debug, "\n\n===== FileLog Stopped");

                        _log.Close();
                        _log.Dispose();
                    }

                    _fs.Dispose();
                }
                catch
                    (Exception)
                {
                    Debugger.Break();
                }
            }
        }

        protected override void WriteInfo(object item)
        {
            // The prefixes share one width, so "INFO : x" and "ERROR: x" line up after the
            // timestamp.
            WriteToFile(string.Format("INFO : {0}", item));
        }

        protected override void WriteError(object item)
        {
            WriteToFile(string.Format("ERROR: {0}", item));
        }

        protected override void WriteDebug(object item)
        {
            WriteToFile(string.Format("DEBUG: {0}", item));
        }

        protected override void WriteTrace(object item)
        {
            WriteToFile(string.Format("TRACE: {0}", item));
        }
    }
}
