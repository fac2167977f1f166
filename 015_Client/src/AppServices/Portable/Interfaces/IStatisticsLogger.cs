/*
 * Logging with format strings and arguments, split into error and diagnostic levels.
 */
namespace Client.AppServices.Portable.Interfaces
{
    public interface IStatisticsLogger
    {
        void LogError(string message, params object[] args);
        void LogDiagnostic(string message, params object[] args);
    }
}
