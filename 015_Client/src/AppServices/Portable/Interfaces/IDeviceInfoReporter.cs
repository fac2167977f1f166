/*
 * Contract for one attempt to report device information; the shown implementation sends it only
 * once.
 */
using System.Threading.Tasks;

namespace Client.AppServices.Portable.Interfaces
{
	public interface IDeviceInfoReporter
	{
        Task TryReportDeviceInfoAsync();
	}
}
