/*
 * Writes log entries as timestamped, level-prefixed lines to a file and keeps the previous run's
 * file as name.pre. The constructor rotates and truncates the file. Each level override adds a
 * prefix and passes the text to WriteToFile, which creates the writer on first use. Writes and
 * Dispose share one lock, and if opening failed both do nothing.
 */
namespace ContentService.Logger
{
	using System;
	using System.IO;

	using global::Portable.Logger;
	using global::Portable.Logger.Interfaces;

	internal class DebugFileLog : LogListener, IDisposable
	{
		private readonly FileStream _fs;
		private readonly object _lock = new object();
		private StreamWriter _log;

		/// <summary>
		/// CTOR
		/// </summary>
		public DebugFileLog(string name, ILogLevelFilter filter)
			: base(filter)
		{
			// when opening server file when file already opened -> IOException
			// simple copy log file to log.pre file
			try
			{
				string logPreName = string.Format("{0}.pre", name);
				if(File.Exists(logPreName))
				{
					// File.Move throws when the target exists, so the older copy is removed first.
					File.Delete(logPreName);
				}
				if(File.Exists(name))
				{
					File.Move(name, logPreName);
				}
			}
			catch(Exception)
			{
			}
			try
			{
				// FileShare.Read lets other processes read the log while it stays open.
				_fs = new FileStream(name, FileMode.OpenOrCreate, FileAccess.ReadWrite,
					FileShare.Read);
				// OpenOrCreate keeps old content if the move failed; truncating empties it, so the
				// seek lands at 0.
				_fs.SetLength(0);
				_fs.Seek(0, SeekOrigin.End);
			}
			catch(Exception)
			{
			}
		}

		protected void WriteToFile(object item)
		{
			if(_fs == null)
			{
				return;
			}
			lock(_lock)
			{
				try
				{
					// _log is set before the start marker is written, so a nested call on this
					// thread, which the re-entrant lock admits, reuses the writer.
					if(_log == null)
					{
						_log = new StreamWriter(_fs);
						Write(LogLevel.Trace, "\n\n===== FileLog Started");
					}
					_log.Write(DateTime.Now + " ");
					_log.WriteLine(item);
					// Flushing each entry keeps the file current even without Dispose.
					_log.Flush();
				}
				catch(Exception ex)
				{
					Console.WriteLine(ex);
				}
			}
		}

		public void Dispose()
		{
			if(_fs == null)
			{
				return;
			}
			lock(_lock)
			{
				try
				{
					if(_log != null)
					{
						Write(LogLevel.Trace, "\n\n===== FileLog Stopped");
						_log.Close();
						_log.Dispose();
					}
					_fs.Dispose();
				}
				catch(Exception ex)
				{
					Console.WriteLine(ex);
				}
			}
		}

		protected override void WriteInfo(object item)
		{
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
