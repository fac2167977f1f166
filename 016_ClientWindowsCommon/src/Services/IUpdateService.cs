/*
 * Describes an update service that checks for new releases on demand or automatically on a
 * settable period, and keeps the date and version of the last check. It downloads the latest
 * version under a cancellation token, checks an already downloaded installer, and reports progress
 * through events for autocheck start and stop, check completion, and download start, progress and
 * completion.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Client.Windows.Common.Services
{
    public interface IUpdateService
    {
        #region public properties

        DateTime LastCheckDate { get; }
        IReleaseVersionInfo LastCheckVersion { get; }
        /// <summary>
        /// AutocheckEnabled is settable, while StartAutocheck and StopAuthocheck start and stop the
        /// periodic check directly; AutocheckStarted and AutocheckStopped are the matching events.
        /// </summary>
        bool AutocheckEnabled { get; set; }

        CultureInfo CurrentCultureInfo { get; set; }

        TimeSpan AutocheckPeriod { get; set; }
        #endregion

        #region public events

        event EventHandler AutocheckStarted;

        event EventHandler AutocheckStopped;

        event EventHandler<CheckForUpdateComplitedEventArgs> CheckComplited;

        event EventHandler<DownloadVersionStartedEventArgs> DownloadStarted;

        event EventHandler<DownloadVersionCompletedEventArgs> DownloadCompleted;

        event EventHandler<DownloadVersionProgressChangedEventArgs> DownloadProgressChanged;

        #endregion

        #region public methods

        void StartAutocheck();

        void StopAuthocheck();

        void ForceCheckForUpdates();

        Task<DownloadVersionResult> DownloadLastVersionAsync(CancellationToken none);

        /// <summary>
        /// download from the server if necessary, and start the process of updating to the latest version.
        /// </summary>
        Task<bool> UpdateToLastVersionAsync(CancellationToken cancellationToken);

        void CheckDownloadedInstallator();
        bool IsOfflineAvailable(Version version);

        #endregion
    }
}
