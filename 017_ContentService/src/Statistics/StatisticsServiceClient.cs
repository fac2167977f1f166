using System.Linq;
using System.Threading.Tasks;
using PelmeMex.Interfaces;
using Client.RestServices.Portable.Interfaces;
using Models.Portable;
using System.Collections.Generic;

namespace ContentService.Statistics
{
    /// <summary>
    /// Sends only content usage. The device-info call is an empty no-op here, and
    /// DeviceInfoServiceClient covers that half.
    /// </summary>
    internal class StatisticsServiceClient : IStatisticsServiceClient
    {
        public StatisticsServiceClient(IObbetroClientApi api)
        {
            _api = api;
        }

        public async Task SendDeviceInfoAsync(DeviceInfoReport deviceInfo)
        {
        }

        public async Task SendContentUsageBatch(IEnumerable<ContentUsagePeriod> periods)
        {
            // The periods are enumerated lazily while the API call consumes them. Each one is
            // converted with ToDalraRex.
            await _api.SendCatalogUsageBatch(
                periods.Select(p => p.ToDalraRex())
                );
        }

        private readonly IObbetroClientApi _api;

    }
}
