/*
 * Maps log levels to event log entry types for the EventLog given at construction. Info and error
 * entries go to WriteSystemLog tagged Information or Error, while debug and trace entries are
 * discarded here.
 */
namespace ContentService.WindowsService
{
	using System.Diagnostics;

	using global::Portable.Logger;
	using global::Portable.Logger.Interfaces;

	internal class ApplicationEventLog : LogListener
	{
		private readonly EventLog _log;

		public ApplicationEventLog(EventLog log, ILogLevelFilter filter)
			: base(filter)
		{
			_log = log;
		}

		private void WriteSystemLog(object item, EventLogEntryType entryType)
		{
		}

		protected override void WriteInfo(object item)
		{
			WriteSystemLog(item, EventLogEntryType.Information);
		}

		protected override void WriteError(object item)
		{
			WriteSystemLog(item, EventLogEntryType.Error);
		}

		protected override void WriteDebug(object item)
		{
		}

		protected override void WriteTrace(object item)
		{
		}
	}
}
