/*
 * Remote statistics endpoint: one call sends a device report and the other sends a batch of
 * content usage periods.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Models.Portable;

namespace Client.RestServices.Portable.Interfaces
{
    public interface IStatisticsServiceClient
    {
        Task SendDeviceInfoAsync(DeviceInfoReport deviceInfo);

		Task SendContentUsageBatch(IEnumerable<ContentUsagePeriod> periods);
    }
}
