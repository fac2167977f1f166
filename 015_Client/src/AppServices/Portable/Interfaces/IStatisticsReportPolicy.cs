/*
 * Decides whether cached statistics are due to be sent now.
 */
namespace Client.AppServices.Portable.Interfaces
{
	public interface IStatisticsReportPolicy
	{
		bool ShouldSendStatistics();
	}
}
