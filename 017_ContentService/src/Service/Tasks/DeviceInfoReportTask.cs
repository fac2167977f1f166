/*
 * Sends device information to the backend through a DeviceInfoReporter. The reporter is built from
 * a client over the public API, a Windows device information provider, a logger adapter and the
 * shared key-value storage. LoggerStub adapts the reporter's IStatisticsLogger calls onto
 * ServiceLog.
 */
using Client.AppServices.Portable.Classes;

using Client.AppServices.Portable.Interfaces;

using ContentService.Service.Logger;

using Portable.Logger;

using DalraRex;

using PelmeMex.Interfaces;

using ContentService.Interfaces;

using ContentService.Portable.Entities;

using ContentService.Statistics;

using Portable.Core.Models;

using Client.RestServices.Portable.Interfaces;

using Client.SecurityServices.Portable.Interfaces;

using Client.Wpf.Helpers;

namespace ContentService.Service.Tasks
{
    using System;
    using System.Threading.Tasks;

    internal class DeviceInfoReportTask : ContentServiceTaskBase
    {
        protected override async Task ExecuteTask(PelmeMex service)
        {
            var publicApi = await service.ApiProvider.GetPublicApi();
            // A new reporter is built on every run. Apart from the key-value storage, nothing is
            // carried over from one run to the next.
            var reporter = new DeviceInfoReporter(new DeviceInfoServiceClient(publicApi), new WindowsDeviceInformationProvider(), new LoggerStub(), service.Data.All.GetKeyValueStorage());            
            await reporter.TryReportDeviceInfoAsync();
        }
    }

    /// <summary>
    /// Error messages go to ServiceLog.Error. Diagnostic messages go to ServiceLog.Debug, not to an
    /// info level.
    /// </summary>
    internal class LoggerStub : IStatisticsLogger
    {
        public void LogError(string message, params object[] args)
        {
            ServiceLog.Error(message, args);
        }

        public void LogDiagnostic(string message, params object[] args)
        {
            ServiceLog.Debug(message, args);
        }
    }
}
