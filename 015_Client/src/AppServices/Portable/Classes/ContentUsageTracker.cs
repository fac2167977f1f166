/*
 * Records how long one URI-addressed item is in use and turns each finished span into a cached
 * content usage period. StartAsync normalizes the URI and stamps the begin time. StopAsync stamps
 * the end time, checks the span with ShouldSaveContentUsagePeriod and asks the converter for a
 * period object. It then fills in the dates and title, saves the period to the statistics cache
 * and asks the processor to try sending. Tracking state lives in the instance fields, so one
 * instance tracks one item at a time.
 */
using System;
using System.Threading.Tasks;
using Client.AppServices.Portable.Interfaces;
using Client.CacheService.Portable.Interfaces;
using Client.Core.Portable.Helpers;

namespace Client.AppServices.Portable.Classes
{
	public class ContentUsageTracker : IContentUsageTracker
	{
        private readonly IStatisticsLogger _logger;
	    private readonly IStatisticsProcessor _statisticsProcessor;
	    private readonly IStatisticsCache _cache;
        private readonly IContentUsagePeriodConverter _contentUsagePeriodConverter;

        public ContentUsageTracker(
            IStatisticsLogger logger, 
            IStatisticsProcessor statisticsProcessor, 
            IStatisticsCache cache,
            IContentUsagePeriodConverter contentUsagePeriodConverter)
		{
			_contentUsagePeriodConverter = contentUsagePeriodConverter;
			_logger = logger;
		    _statisticsProcessor = statisticsProcessor;
            _cache = cache;
		}

		/// <summary>
		/// Spans of this length or shorter are dropped: a span of exactly 5 s is not saved, while 6
		/// s is.
		/// </summary>
		private static readonly TimeSpan MinimumContentUsageInterval = TimeSpan.FromSeconds(5);

		private string _currentUri;
		private string _title;
		private DateTime? _beginDate = null;
        private DateTime? _endDate = null;

	    public bool Started
	    {
	        // Only the begin time marks a running session; StopAsync clears it but leaves _endDate
	        // set.
	        get { return _beginDate != null; }
	    }

		public async Task StartAsync(string uri, string title)
		{
			// Starting a new item closes the previous one first; that stop is awaited.
			if (Started)
				await StopAsync();

			_title = title;

			try
			{
				var parsedUri = new Uri(uri);

				_currentUri = parsedUri.GetComponents(UriComponents.SchemeAndServer | UriComponents.UserInfo | UriComponents.Path, UriFormat.Unescaped);
				_beginDate = DateTime.Now;
				_logger.LogDiagnostic("Start tracking uri ({0}) at {1}.", _currentUri, _beginDate);
			}
			catch (Exception)
			{
				// A null or malformed uri makes the Uri constructor throw, so _beginDate stays
				// unset and the tracker is not started, although _title has already been replaced.
				_logger.LogDiagnostic("Ignore tracking request. Bad uri {0}", uri);
			}
		}

		protected bool ShouldSaveContentUsagePeriod()
		{
		    // DateTime.Now can move backwards when the system clock changes, so the order of the
		    // two stamps is checked rather than assumed.
		    if (_beginDate > _endDate)
            {
                _logger.LogDiagnostic("Tracker will not save period - inconsistent period.");
                return false;
            }

		    var contentUsageInterval = _endDate - _beginDate;
            if (contentUsageInterval <= MinimumContentUsageInterval)
		    {
		        _logger.LogDiagnostic("Tracker will not save period - too small period.");
		        return false;
		    }

			// Only URIs that the helper accepts are recorded.
			if (!UriHelper.IsServiceBundleFileUri(_currentUri))
			{
				_logger.LogDiagnostic("Tracker will not save period - uri ({0}) is not allowed to tack.", _currentUri);
				return false;
			}

            return true;
		}

		public async Task StopAsync()
		{
		    _endDate = DateTime.Now;
            _logger.LogDiagnostic("Try to stop tracking uri ({0}) at {1}.", _currentUri, _endDate);

            // These early returns come before the try block, so its finally does not run, and a
            // stop without a successful start changes only _endDate.
            if (_currentUri == null)
			{
				_logger.LogError("Tracker will not save period - currentUri is null.");
				return;
			}

            if (_beginDate == null)
			{
				_logger.LogError("Tracker will not save period - beginDate is null.");
				return;
			}

			try
			{
			    if (!ShouldSaveContentUsagePeriod()) return;
			    _logger.LogDiagnostic("Tracker will save period.");
			    var contentUsagePeriod = await _contentUsagePeriodConverter.FromUriAsync(_currentUri);
			    // A null period from the converter skips saving, and the finally block still
			    // resets the session.
			    if (contentUsagePeriod == null) return;
			    contentUsagePeriod.BeginDate = _beginDate.Value;
			    contentUsagePeriod.EndDate = _endDate.Value;
			    contentUsagePeriod.Title = _title;

			    // Saving before the send attempt lets the processor count this period when it
			    // decides whether to send.
			    _cache.Save(contentUsagePeriod);

			    _logger.LogDiagnostic("Tracker saved period successfully.");

			    _statisticsProcessor.TrySendStatistics();
			}
			catch (Exception ex)
			{
			    _logger.LogError("Tracker will not save period - an error occurred: {0}.", ex.Message);
			}
			finally
			{
				// Runs after a save, a skip or an error alike, so the next StartAsync begins from
				// a cleared state.
				_title = null;
				_currentUri = null;
			    _beginDate = null;
			}
		}
    }
}
