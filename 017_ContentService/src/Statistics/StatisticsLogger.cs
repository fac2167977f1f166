/*
 * Routes statistics log calls into the service log, writing both errors and diagnostics at Debug
 * level with message and arguments unchanged.
 */
using Client.AppServices.Portable.Interfaces;
using ContentService.Service.Logger;

namespace ContentService.Statistics
{
    internal class StatisticsLogger : IStatisticsLogger
    {
        public void LogError(string message, params object[] args)
        {
            ServiceLog.Debug(message, args);
        }

        public void LogDiagnostic(string message, params object[] args)
        {
            ServiceLog.Debug(message, args);
        }
    }
}
