/*
 * Statistics client that converts device reports with ToDalraRex and sends them to the public API.
 * Its usage-batch method returns without doing anything, the reverse of StatisticsServiceClient.
 */
using System.Threading.Tasks;
using PelmeMex.Interfaces;
using Client.RestServices.Portable.Interfaces;
using Models.Portable;
using System.Collections.Generic;

namespace ContentService.Statistics
{
    internal class DeviceInfoServiceClient : IStatisticsServiceClient
    {
        public DeviceInfoServiceClient(IObbetroPublicApi api)
        {
            _api = api;
        }

        public async Task SendDeviceInfoAsync(DeviceInfoReport deviceInfo)
        {
            await _api.SendVenderUsageLog(deviceInfo.ToDalraRex());
        }

        public async Task SendContentUsageBatch(IEnumerable<ContentUsagePeriod> periods)
        {
        }

        private readonly IObbetroPublicApi _api;
    }
}
