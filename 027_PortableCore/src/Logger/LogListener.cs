/*
 * Base class for log outputs. Write drops an item when a filter is set and refuses its level.
 * Otherwise it passes Error and Warning items to WriteError, and Info, Debug and Trace items to
 * their own methods, which subclasses implement.
 */
using Portable.Logger.Interfaces;

namespace Portable.Logger
{
    /// <summary>
    /// A log output: receives the items whose level its filter allows.
    /// </summary>
    public abstract class LogListener
    {
        private readonly ILogLevelFilter _filter;

        protected LogListener(ILogLevelFilter filter)
        {
            _filter = filter;
        }

        public void Write(LogLevel level, object item)
        {
            if (_filter != null && !_filter.IsLevelAllowed(level))
            {
                return;
            }
            // Unknown and Disable match no case, so their items are dropped even when the filter
            // allows them.
            switch (level)
            {
                case LogLevel.Error:
                case LogLevel.Warning:
                    WriteError(item);
                    break;
                case LogLevel.Info:
                    WriteInfo(item);
                    break;
                case LogLevel.Debug:
                    WriteDebug(item);
                    break;
                case LogLevel.Trace:
                    WriteTrace(item);
                    break;
            }
        }

        protected abstract void WriteInfo(object item);

        protected abstract void WriteError(object item);

        protected abstract void WriteDebug(object item);

        protected abstract void WriteTrace(object item);
    }
}
