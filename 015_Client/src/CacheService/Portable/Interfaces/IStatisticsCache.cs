/*
 * Batch cache of content usage periods that also reports the latest period end date, which the
 * processor uses for its age check.
 */
using System;
using Models.Portable;

namespace Client.CacheService.Portable.Interfaces
{
	public interface IStatisticsCache : IBatchCache<ContentUsagePeriod>
	{
		DateTime GetLastEndDate();
	}
}
