/*
 * Forwards logging calls and listener registration to the shared Log class, giving the service one
 * static entry point for its log.
 */
using System;
using Portable.Logger;
using Portable.Logger.Interfaces;

namespace ContentService.Service.Logger
{
	internal static class ServiceLog
	{
		public static ILogService Instance { get { return Log.Instance; } }

		public static void AddListener(LogListener listener)
		{
			Log.AddListener (listener);
		}

		public static void RemoveListener(LogListener listener)
		{
			Log.RemoveListener (listener);
		}

		/// <summary>
		/// The format string and arguments pass straight through to the matching Log level,
		/// unchanged.
		/// </summary>
		public static void Error(string format, params Object[] args)
		{
			Log.Error (format, args);
		}

		public static void Info(string format, params Object[] args)
		{
			Log.Info (format, args);
		}

		public static void Debug(string format, params Object[] args)
		{
			Log.Debug (format, args);
		}

		public static void Trace(string format, params Object[] args)
		{
			Log.Trace (format, args);
		}
	}
}
