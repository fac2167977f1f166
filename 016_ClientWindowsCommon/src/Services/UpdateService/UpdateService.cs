/*
 * Combines an update checker and a download manager behind IUpdateService. The checker polls for
 * releases and keeps the latest one it found. The download manager fetches installers relative to
 * the system temp path. Events from both are forwarded unchanged through the protected On methods.
 * A single _isBusy flag, switched with Interlocked, lets only one download or install run at a
 * time. DownloadLastVersionAsync and UpdateToLastVersionAsync both throw until a check has
 * produced LastCheckVersion.
 */
using PelmeMex;
using PelmeMex.Interfaces;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Client.Windows.Common.Services.UpdateService
{
	internal class UpdateService : IUpdateService, IDisposable
	{
		/// <summary>
		/// This is in milliseconds: 5 * 1000 = 5000 ms, or five seconds.
		/// </summary>
		public const int AutocheckPeriodDefault = 5 * 1000;

		private readonly UpdateChecker _updateChecker;
		private readonly UpdateDownloadManager _applicationUpdater;
		private readonly IApplicationService _applicationService;
		/// <summary>
		/// The flag is 0 when idle and 1 while a download or update runs. It changes only through
		/// Interlocked.CompareExchange, so two concurrent callers cannot both claim it.
		/// </summary>
		private int _isBusy;

		#region Constructor

		public UpdateService(IApplicationService applicationService)
		{
			_applicationService = applicationService;

			var applicationsApi = ObbetroApi.GetApplicationsApi();
			_updateChecker = new UpdateChecker("2", applicationsApi, applicationService.ApplicationVersion, AutocheckPeriodDefault);
			_applicationUpdater = new UpdateDownloadManager(Path.GetTempPath(), applicationService.ApplicationName);

			_updateChecker.AutocheckStarted += this._updateChecker_AutocheckStarted;
			_updateChecker.AutocheckStopped += this._updateChecker_AutocheckStopped;
			_updateChecker.CheckComplited += this._updateChecker_CheckComplited;

			_applicationUpdater.DownloadCompleted += _applicationUpdater_DownloadCompleted;
			_applicationUpdater.DownloadProgressChanged += this._applicationUpdater_DownloadProgressChanged;
			_applicationUpdater.DownloadStarted += this._applicationUpdater_DownloadStarted;
		}

		#endregion
		#region IUpdateService
		public TimeSpan AutocheckPeriod
		{
			get { return TimeSpan.FromMilliseconds(_updateChecker.AutocheckPeriod); }
			// The value is cast to whole milliseconds, so any fraction is truncated; 1.5 ms
			// becomes 1.
			set { _updateChecker.AutocheckPeriod = (int)value.TotalMilliseconds; }
		}

		public bool AutocheckEnabled
		{
			get { return _updateChecker.IsAutocheckStarted; }
			set
			{
				// The setter ignores whether starting or stopping succeeded. StartAutocheck, by
				// contrast, throws.
				if (value)
				{
					_updateChecker.TryStartAutocheck();
				}
				else
				{
					_updateChecker.TryStopAutocheck();
				}
			}
		}

		public IReleaseVersionInfo LastCheckVersion
		{
			get { return _updateChecker.LastCheckVersion; }
		}

		public DateTime LastCheckDate
		{
			// The checker stores the date as a Windows file time, and FromFileTime converts it to
			// local time.
			get { return DateTime.FromFileTime(_updateChecker.LastCheckDate); }
		}

		public CultureInfo CurrentCultureInfo
		{
			get { return _updateChecker.CurrentCultureInfo; }
			set { _updateChecker.CurrentCultureInfo = value; }
		}
			

		public event EventHandler<CheckForUpdateComplitedEventArgs> CheckComplited;
		public event EventHandler<DownloadVersionStartedEventArgs> DownloadStarted;
		public event EventHandler<DownloadVersionCompletedEventArgs> DownloadCompleted;
		public event EventHandler<DownloadVersionProgressChangedEventArgs> DownloadProgressChanged;
		public event EventHandler AutocheckStarted;
		public event EventHandler AutocheckStopped;

		public void CheckDownloadedInstallator()
		{
			var updates = _applicationUpdater.GetDownloadedUpdates();

			foreach (var update in updates)
			{
				// Installers that are not newer than the running version are deleted. For example,
				// a 1.2 installer is deleted while 1.2 or 1.3 runs, and newer installers stay on
				// disk.
				if (update.Version <= _applicationService.ApplicationVersion)
				{
					File.Delete(update.FilePath);
				}
			}
		}

		public bool IsOfflineAvailable(Version version)
		{
			return _applicationUpdater.IsOfflineAvailable(version);
		}

		public void StartAutocheck()
		{
			// A false result, which the message treats as "already started", becomes an exception
			// here.
			if (!_updateChecker.TryStartAutocheck())
			{
				throw new InvalidOperationException("Already started!");
			}
		}

		public void StopAuthocheck()
		{
			_updateChecker.TryStopAutocheck();
		}

		public Task<DownloadVersionResult> DownloadLastVersionAsync(CancellationToken cancellationToken)
		{
			var version = _updateChecker.LastCheckVersion;
			if (version == null)
			{
				throw new InvalidOperationException("No last updates");
			}

			// This claims the busy flag. If the flag was already 1, another operation holds it,
			// and this call fails without changing it.
			if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
			{
				throw new InvalidOperationException("Update service is busy.");
			}

			try
			{
				// The continuation releases the flag however the download ends, whether it
				// succeeds, faults or is cancelled, and returns the original task. Unwrap then
				// yields a task that carries the download's own result or exception.
				return _applicationUpdater.DownloadVersionAsync(version, cancellationToken)
					.ContinueWith(t =>
					{
						Interlocked.CompareExchange(ref _isBusy, 0, 1);
						return t;
					})
					.Unwrap();
			}
			catch (Exception)
			{
				// This covers DownloadVersionAsync throwing synchronously, before any task exists
				// to release the flag.
				Interlocked.CompareExchange(ref _isBusy, 0, 1);
				throw;
			}
		}

		public async Task<bool> UpdateToLastVersionAsync(CancellationToken cancellationToken)
		{
			var releaseVersion = _updateChecker.LastCheckVersion;
			if (releaseVersion == null)
			{
				throw new InvalidOperationException("No last updates");
			}

			if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
			{
				throw new InvalidOperationException("Update service is busy.");
			}

			try
			{
				// Looks up the local installer path for the last checked version and hands it to
				// the application service, which starts the update.
				var filePath = _applicationUpdater.GetDownloadedVersionPath(releaseVersion.Version);
				var result = await _applicationService.StartApplicationUpdateAsync(filePath, cancellationToken);
				return result;
			}
			finally
			{
				// The flag is freed after the await completes or throws, including on
				// cancellation.
				Interlocked.CompareExchange(ref _isBusy, 0, 1);
			}
		}
		#endregion
		#region Methods

		public void ForceCheckForUpdates()
		{
			_updateChecker.ForceCheckForUpdates();
		}
		#endregion
		#region IDisposable

		/// <summary>
		/// Disposes both components that the constructor created.
		/// </summary>
		public void Dispose()
		{
			_applicationUpdater.Dispose();
			_updateChecker.Dispose();
		}
		#endregion

		#region EventHandlers

		protected virtual void OnCheckComplited(CheckForUpdateComplitedEventArgs e)
		{
			CheckComplited?.Invoke(this, e);
		}

		protected virtual void OnDownloadStarted(DownloadVersionStartedEventArgs e)
		{
			DownloadStarted?.Invoke(this, e);
		}

		protected virtual void OnDownloadCompleted(DownloadVersionCompletedEventArgs e)
		{
			DownloadCompleted?.Invoke(this, e);
		}

		protected virtual void OnDownloadProgressChanged(DownloadVersionProgressChangedEventArgs e)
		{
			DownloadProgressChanged?.Invoke(this, e);
		}

		protected virtual void OnAutocheckStarted()
		{
			AutocheckStarted?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnAutocheckStopped()
		{
			AutocheckStopped?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The handlers below re-raise each component event with this service as the sender and
		/// pass the original arguments through.
		/// </summary>
		private void _applicationUpdater_DownloadStarted(object sender, DownloadVersionStartedEventArgs e)
		{
			this.OnDownloadStarted(e);
		}

		private void _applicationUpdater_DownloadProgressChanged(object sender, DownloadVersionProgressChangedEventArgs e)
		{
			this.OnDownloadProgressChanged(e);
		}

		private void _applicationUpdater_DownloadCompleted(
			object sender, DownloadVersionCompletedEventArgs e)
		{
			this.OnDownloadCompleted(e);
		}


		private void _updateChecker_CheckComplited(object sender, CheckForUpdateComplitedEventArgs e)
		{
			this.OnCheckComplited(e);
		}

		private void _updateChecker_AutocheckStopped(object sender, EventArgs e)
		{
			this.OnAutocheckStopped();
		}

		private void _updateChecker_AutocheckStarted(object sender, EventArgs e)
		{
			this.OnAutocheckStarted();
		}

		#endregion
	}
}
