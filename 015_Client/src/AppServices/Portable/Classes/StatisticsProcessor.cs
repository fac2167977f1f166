/*
 * Uploads cached content usage periods in batches once the cache is large or stale enough.
 * TrySendStatistics takes a one-slot semaphore and checks ShouldSendStatistics. It then repeatedly
 * claims up to 1000 records under a new batch id, sends them and deletes them, until a claim comes
 * back empty. A failed batch is returned to the cache and ends the run, and the error is logged.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Client.AppServices.Portable.Interfaces;
using Client.CacheService.Portable.Interfaces;
using Client.Core.Portable.Helpers;
using Client.RestServices.Portable.Interfaces;

namespace Client.AppServices.Portable.Classes
{
    public class StatisticsProcessor : IStatisticsProcessor, IStatisticsReportPolicy
    {
		/// <summary>
		/// Once the newest cached period ended at least this long ago, any nonempty cache is sent.
		/// </summary>
		public static readonly TimeSpan ExpirationInterval = TimeSpan.FromHours(6);

    	/// <summary>
    	/// Reaching this many cached periods triggers a send regardless of age.
    	/// </summary>
    	public const int MaximumContentUsagePeriodsCount = 50; 
		public const int MaximumContentUsagePeriodsCountForSend = 1000;

        private readonly IStatisticsLogger _logger;
	    private readonly IStatisticsCache _contentUsageCache;
        private readonly IStatisticsServiceClient _statisticsClient;
        private readonly SemaphoreSlim _sendSemaphore;

        public StatisticsProcessor(
			IStatisticsServiceClient statisticsClient,
			IStatisticsCache contentUsageCache,
            IStatisticsLogger logger)
        {
            _logger = logger;
	        _contentUsageCache = contentUsageCache;
			_statisticsClient = statisticsClient;
            _sendSemaphore = new SemaphoreSlim(1,1);
        }

        public async Task TrySendStatistics()
        {
            // Runs are serialized, and a caller that waits here rechecks the policy, so it sends
            // only what is still due.
            await _sendSemaphore.WaitAsync();
            try
            {
	            if (!ShouldSendStatistics())
		            return;
				_logger.LogDiagnostic("Processing started.");

				bool hasNextBatch = true;

				while (hasNextBatch)
				{
					var batchId = IdHelper.Generate();
					try
					{
						// The records fetched under batchId are the ones later deleted or returned
						// by the same id.
						var records = _contentUsageCache.GetBatch(batchId, MaximumContentUsagePeriodsCountForSend).ToList();
						if (records.Count <= 0)
						{
							hasNextBatch = false;
							break;
						}
						await _statisticsClient.SendContentUsageBatch(records);
						_contentUsageCache.DeleteBatch(batchId);
					}
					catch
					{
						// Hands the claimed records back for a later run before the rethrow ends
						// the loop and reaches the outer catch.
						_contentUsageCache.ReturnBatch(batchId);
						throw;
					}
				}
				_logger.LogDiagnostic("Processing stopped.");
            }
            catch (Exception ex)
            {
                _logger.LogError("Processing stopped - an error occurred: {0}.", ex.Message);
            }
            finally
            {
                _sendSemaphore.Release();
            }
        }

	    public bool ShouldSendStatistics()
	    {
		    var periodsCount = _contentUsageCache.GetCount();

			// For example, 10 periods with the last one ending 7 h ago give true, 10 periods
			// ending 2 h ago give false, 50 or more give true at once, and an empty cache gives
			// false.
			if (periodsCount > 0)
			{
				if (periodsCount >= MaximumContentUsagePeriodsCount)
					return true;

				var lastEndDate = _contentUsageCache.GetLastEndDate();
                if (DateTime.Now - lastEndDate >= ExpirationInterval)
					return true;
			}

			return false;
	    }
    }
}
