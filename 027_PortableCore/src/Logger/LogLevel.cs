namespace Portable.Logger.Interfaces
{
    /// <summary>
    /// Log levels in order of verbosity; a filter lets a level through when it is at or below the allowed one.
    /// </summary>
    public enum LogLevel
    {
        Unknown,
        Disable,
        Error,
        Warning,
        Info,
        Debug,
        Trace
    }

    public interface ILogLevelFilter
    {
        bool IsLevelAllowed(LogLevel level);
    }

    public interface ILogService
    {
        void Trace(string format, params object[] args);
        void Debug(string format, params object[] args);
        void Info(string format, params object[] args);
        void Error(string format, params object[] args);
    }
}
