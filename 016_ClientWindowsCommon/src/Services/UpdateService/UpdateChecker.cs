/*
 * Asks an applications API for the versions published under a client id, picks the highest, and
 * reports whether it is newer than the running application. A single one-shot threading timer
 * drives the checks: starting autocheck fires it immediately, and each callback re-arms it for
 * AutocheckPeriod milliseconds only while autocheck is still on, rather than relying on a
 * repeating period. State shared across threads, such as the started flag, period, culture, and
 * last result, is read and written through Interlocked. Each finished check stores its result and
 * time, then raises CheckComplited on the timer's thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalraRex;
using PelmeMex.Interfaces;
using Portable.Logger;

namespace Client.Windows.Common.Services.UpdateService
{
    internal class UpdateChecker: IDisposable
    {
        private readonly IObbetroApplicationsApi _api;
        private readonly Version _applicationVersion;
        private readonly Timer _updateCheckTimer;
        private readonly string _clientId;

        /// <summary>
        /// Milliseconds from the end of one check to the start of the next; it is always positive,
        /// and the default is 5000 (5 seconds).
        /// </summary>
        private int _autocheckPeriod;
        /// <summary>
        /// Stored as 0 or 1 rather than bool so that Interlocked.CompareExchange can flip it
        /// atomically in TryStartAutocheck and TryStopAutocheck.
        /// </summary>
        private int _isAutocheckStarted;
        /// <summary>
        /// Null before any check has run, or when the last check found nothing newer.
        /// </summary>
        private VersionInfo _lastCheckVersion;
        /// <summary>
        /// Time of the last finished check in Windows file-time format from
        /// DateTime.Now.ToFileTime; 0 means no check has finished yet.
        /// </summary>
        private long _lastCheckDate;
        private CultureInfo _currentCultureInfo;

        public UpdateChecker(string clientId, IObbetroApplicationsApi obbetroApplicationsApi, Version applicationVersion, int autocheckPeriod = 5*1000)
        {
			if (clientId == null)
			{
				throw new ArgumentNullException("clientId");
			}

			if (autocheckPeriod <= 0)
			{
				throw new ArgumentOutOfRangeException("AutocheckPeriod value must be great then 0", innerException: null);
			}

	        // Captures the constructing thread's culture, so release notes are chosen by it and
	        // not by the timer thread's culture.
	        _currentCultureInfo = Thread.CurrentThread.CurrentCulture;
			_clientId = clientId;
            _api = obbetroApplicationsApi;
            _applicationVersion = applicationVersion;
            // Created disarmed, with due time and period both Timeout.Infinite, so nothing runs
            // until TryStartAutocheck or ForceCheckForUpdates arms it.
            _updateCheckTimer = new Timer(UpdateCheckTimer_Callback, null, Timeout.Infinite, Timeout.Infinite);
            _lastCheckDate = 0;
            _isAutocheckStarted = 0;
            _autocheckPeriod = autocheckPeriod;
        }

        public VersionInfo LastCheckVersion
        {
            // CompareExchange with equal comparand and value is an atomic read that never changes
            // the field.
            get { return Interlocked.CompareExchange(ref _lastCheckVersion, null, null); }
        }

        public long LastCheckDate
        {
            // Same atomic-read pattern; in a 32-bit process it also keeps the 64-bit value from
            // being read half-written.
            get { return Interlocked.CompareExchange(ref _lastCheckDate, 0, 0); } 
        }

		public event EventHandler<CheckForUpdateComplitedEventArgs> CheckComplited;
	    public event EventHandler AutocheckStarted;
		public event EventHandler AutocheckStopped;

		public void Dispose()
		{
			// Stopping first raises AutocheckStopped if autocheck was running, before the timer is
			// disposed.
			TryStopAutocheck();
			_updateCheckTimer.Dispose();
		}

	    public int AutocheckPeriod 
		{
			get { return Interlocked.CompareExchange(ref _autocheckPeriod, 0, 0); }
			set 
			{
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException("AutocheckPeriod value must be great then 0", innerException: null);
				}

			    // Exchange returns the previous period, and an unchanged value ends here.
			    // Otherwise a running autocheck is rescheduled from now; for example, setting
			    // 60000 while it is on moves the pending check to one minute ahead.
			    if (Equals(Interlocked.Exchange(ref _autocheckPeriod, value), value))
			    {
			        return;
			    }
				if (IsAutocheckStarted)
				{
                    _updateCheckTimer.Change(value, Timeout.Infinite);
				}
			}
		}

		public bool IsAutocheckStarted 
		{ 
			get { return Interlocked.CompareExchange(ref _isAutocheckStarted, 0, 0) != 0; } 
		}

        public CultureInfo CurrentCultureInfo
        {
            get { return Interlocked.CompareExchange(ref _currentCultureInfo, null, null); }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                Interlocked.Exchange(ref _currentCultureInfo, value);
            }
        }

        public bool TryStartAutocheck()
		{
			// Only the call that moves the flag from 0 to 1 arms the timer; a second call sees 1
			// and returns false without firing another check.
			if (Interlocked.CompareExchange(ref _isAutocheckStarted, 1, 0) == 1)
			{
				return false;
			}
            // Due time 0 runs the first check at once on a thread-pool thread; later checks are
            // re-armed by the callback itself.
            _updateCheckTimer.Change(0, Timeout.Infinite);
			OnAutocheckStarted();
			return true;
		}

		public bool TryStopAutocheck()
		{
            // Only the call that moves the flag from 1 to 0 disarms the timer and raises
            // AutocheckStopped. A check already running sees the cleared flag in its finally block
            // and does not re-arm.
            if (Interlocked.CompareExchange(ref _isAutocheckStarted, 0, 1) == 0)
            {
                return false;
            }

            _updateCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);
			OnAutocheckStopped();
			return true;
		}

	    public void ForceCheckForUpdates()
	    {
	        // Runs a check now, replacing any pending due time. If autocheck is on, the callback
	        // then re-arms the regular period; if it is off, the timer stays idle after this one
	        // check.
	        _updateCheckTimer.Change(0, Timeout.Infinite);
	    }

	    protected virtual void OnCheckComplited(CheckForUpdateComplitedEventArgs e)
        {
            // Copying the delegate first means a handler removed on another thread cannot cause a
            // null call between the check and the invoke.
            var handler = CheckComplited;
            if (handler != null)
            {
                handler(this, e);
            }
        }

		protected virtual void OnAutocheckStarted()
		{
			var handler = AutocheckStarted;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		protected virtual void OnAutocheckStopped()
		{
			var handler = AutocheckStopped;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Blocks a thread-pool thread until the async check finishes; failures from the API, from
		/// building the version info, or from CheckComplited handlers all arrive here.
		/// </summary>
		private void UpdateCheckTimer_Callback(object state)
        {
			try
			{
			    // Wait wraps failures in an AggregateException, which is why the catch unpacks
			    // InnerExceptions.
			    DoCheckForUpdates().Wait();
			}
			catch (Exception ex)
			{
			    string exceptionMessage = null;
			    // Each inner exception is logged in full, with newlines between them.
			    if (ex is AggregateException)
			    {
			        AggregateException aggregateException = ex as AggregateException;
                    exceptionMessage = string.Join("\n", aggregateException.InnerExceptions.Select(e => e.ToString()));
			    }
			    else
			    {
                    exceptionMessage = ex.ToString();
			    }
				Log.Error("UpdateCheckTimer error : {0}", exceptionMessage);
			}
			finally
			{
				// Re-arming in finally means a failed check still schedules the next one; the
				// setter keeps the interval positive, so the started flag is what decides.
				var interval = AutocheckPeriod;
				if (IsAutocheckStarted && interval > 0)
				{
				    _updateCheckTimer.Change(interval, Timeout.Infinite);
				}
			}
            
        }

        /// <summary>
        /// Each field is replaced atomically on its own, but the pair is not updated as one unit.
        /// </summary>
        private void SetCheckForUpdateResult(VersionInfo versionInfo, long checkDateTime)
        {
            Interlocked.Exchange(ref _lastCheckVersion, versionInfo);
            Interlocked.Exchange(ref _lastCheckDate, checkDateTime);
        }

        private async Task DoCheckForUpdates()
        {
	        // Stays null unless the published version is strictly greater than the running one, so
	        // an equal version reports no update.
	        VersionInfo newVersionInfo = null;
            // Read once, so one check uses a single culture even if the property changes
            // meanwhile.
            var currentCultureInfo = CurrentCultureInfo;
	        var lastCheckVersion = await GetLastVersionInfo(_clientId, _api, currentCultureInfo);
            if (lastCheckVersion != null && _applicationVersion < lastCheckVersion.Version)
            {
                newVersionInfo = lastCheckVersion;
            }
	        // Stored even when nothing newer was found, which clears any earlier result and
	        // records the check time.
	        SetCheckForUpdateResult(newVersionInfo, DateTime.Now.ToFileTime());
			OnCheckComplited(new CheckForUpdateComplitedEventArgs(newVersionInfo != null, newVersionInfo, currentCultureInfo));
        }

		private static async Task<VersionInfo> GetLastVersionInfo(string clientId, IObbetroApplicationsApi obbetroApplicationsApi, CultureInfo cultureInfo)
		{
			var versionInfo = await GetLastApplicationVersionAsync(clientId, obbetroApplicationsApi);
			// Null when the API returns no versions, which ends the check with no update.
			if (versionInfo == null)
			{
				return null;
			}

			return GetVersionInfo(versionInfo, cultureInfo);
		}

		private static async Task<ApplicationVersion> GetLastApplicationVersionAsync(string clientId,
			IObbetroApplicationsApi obbetroApplicationsApi)
		{
			// The comparison is strict, so when two entries share the highest version, the first
			// one seen is kept.
			var versions = await obbetroApplicationsApi.GetApplications(clientId);
			ApplicationVersion lastCheckVersion = null;
			foreach (var applicationVersion in versions)
			{
				if (lastCheckVersion == null || applicationVersion.Version > lastCheckVersion.Version)
				{
					lastCheckVersion = applicationVersion;
				}
			}

			return lastCheckVersion;
		}

		private static VersionInfo GetVersionInfo(ApplicationVersion applicationVersion, CultureInfo cultureInfo)
		{
			// Culture names use hyphens while release note keys use underscores, so en-US is
			// looked up as en_US. An exact match is required; en_US does not fall back to an en
			// key.
			var cultureInfoName = cultureInfo.Name.Replace('-', '_');
			// When no key matches, FirstOrDefault yields a default pair and releaseNote becomes
			// null.
			var releaseNote = applicationVersion.ReleaseNotes.DefaultIfEmpty(new KeyValuePair<string, string>(string.Empty, string.Empty))
				.FirstOrDefault(v => v.Key == cultureInfoName).Value;

			// A malformed or relative Url makes new Uri throw, failing the whole check, and the
			// timer callback then logs the exception.
			return new VersionInfo(applicationVersion.Version, new Uri(applicationVersion.Url), releaseNote);
		}
	}
}
