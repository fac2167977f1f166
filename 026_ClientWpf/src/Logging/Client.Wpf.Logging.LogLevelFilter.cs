/*
 * Passes a log level when its enum value is less than or equal to the level given at construction.
 */
using Portable.Logger.Interfaces;

namespace Client.Wpf.Logging
{
    internal class LogLevelFilter : ILogLevelFilter
    {
        private LogLevel _allowed;

        public LogLevelFilter(LogLevel allowed)
        {
            _allowed = allowed;
        }

        public bool IsLevelAllowed(LogLevel level)
        {
            return level <= _allowed;
        }
    }
}
