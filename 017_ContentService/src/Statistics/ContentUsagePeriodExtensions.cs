/*
 * Maps a ContentUsagePeriod onto the CatalogUsageLog shape sent to the client API, copying dates,
 * ids and path field for field and turning the version into a string.
 */
using DalraRex;
using Models.Portable;

namespace ContentService.Statistics
{
    internal static class ContentUsagePeriodExtensions
    {

        public static CatalogUsageLog ToDalraRex(this ContentUsagePeriod item)
        {
            return new CatalogUsageLog()
            {
                BeginDate = item.BeginDate,
                CatalogId = item.CatalogId,
                ClientId = item.ClientId,
                EndDate = item.EndDate,
                FilePath = item.FilePath,
                Version = item.Version.ToString()
            };
        }
    }
}
