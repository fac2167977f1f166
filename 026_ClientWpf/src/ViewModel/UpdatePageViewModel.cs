/*
 * Drives the update page: it shows the version found by the update service, lets the user ask for
 * a new check, and downloads or installs that version. Load builds the view and either copies the
 * service's cached check result or starts a fresh check. The service then reports back through
 * four events that the constructor subscribes to weakly and Close unsubscribes from. The commands
 * only call the service. After Load, the bound flags (IsNewVersionAvailable, IsDownloading,
 * IsComplete, IsError, DownloadProgress) change in those event handlers, which is how the view
 * follows the check and download.
 */
#region << Using >>

using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Obbetro.EBook.Client.Web.Services.Misc;
using Client.Windows.Common.Services;
using Client.Wpf.Navigator;
using Client.Wpf.Properties;
using Client.Wpf.View;
using MvvmCross.Core.ViewModels;

#endregion

namespace Client.Wpf.ViewModel {
    public class UpdatePageViewModel : PageBaseViewModel {
        #region Fields

        private readonly IApplicationService _applicationService;
        private readonly IUserInteractionService _userInteractionService;
        private INavigator _navigator;
        private readonly IUpdateService _updateService;

        private bool _isNewVersionAvailable;
        private Version _version;
        private string _releaseNotes;
        private DateTime? _lastCheckDate;

        private bool _isDownloading;
        private bool _isComplete;
        private bool _isError;
        private int _downloadProgress;

        private readonly ICommand _checkForNewVersionCommand;
        private readonly ICommand _downloadOrInstallNewVersionCommand;

        #endregion

        #region .ctor

        public UpdatePageViewModel(Uri uri, 
            INavigator rootNavigator,
            IApplicationService applicationService,
            IUserInteractionService userInteractionService,
            IUpdateService updateService)
            : base(uri, rootNavigator, userInteractionService) {
            Title = Strings.UpdatePageViewTitle;

            _applicationService = applicationService;
            _userInteractionService = userInteractionService;
            _updateService = updateService;
            _navigator = rootNavigator;

            _checkForNewVersionCommand = new MvxCommand(CheckForNewVersionExecute);
            _downloadOrInstallNewVersionCommand = new MvxCommand(DownloadOrInstallNewVersionExecute);

            // Weak subscriptions stop the service's event lists from keeping this view model
            // alive. The event names are passed as strings, so each must match an event on
            // IUpdateService exactly, and Close must remove the same name and handler pairs.
            WeakEventManager<IUpdateService, CheckForUpdateComplitedEventArgs>.AddHandler(_updateService, "CheckComplited", UpdateServiceCheckComplitedEvent);
            WeakEventManager<IUpdateService, DownloadVersionStartedEventArgs>.AddHandler(_updateService, "DownloadStarted", UpdateServiceDownloadStartedEvent);
            WeakEventManager<IUpdateService, DownloadVersionCompletedEventArgs>.AddHandler(_updateService, "DownloadCompleted", UpdateServiceDownloadFinishedEvent);
            WeakEventManager<IUpdateService, DownloadVersionProgressChangedEventArgs>.AddHandler(_updateService, "DownloadProgressChanged", UpdateServiceDownloadProgressChangedEvent);
        }

        private void UpdateServiceDownloadProgressChangedEvent(object sender, DownloadVersionProgressChangedEventArgs e) {
            // Percent is rounded up, so any partial progress shows at least 1. For example, 512 of
            // 1000 bytes gives 51.2, which becomes 52.
            DownloadProgress = (int) Math.Ceiling(e.BytesReceived * 100.0 / e.TotalBytesToReceive);
        }

        #endregion

        #region Properties

        public override bool IsUseless {
            get {
                return true;
            }
        }

        public bool IsNewVersionAvailable {
            get { return _isNewVersionAvailable; }
            private set { SetProperty(ref _isNewVersionAvailable, value); }
        }

        public Version Version {
            get { return _version; }
            private set { SetProperty(ref _version, value); }
        }

        public string ReleaseNotes {
            get { return _releaseNotes; }
            private set { SetProperty(ref _releaseNotes, value); }
        }

        public DateTime? LastCheckDate {
            get { return _lastCheckDate; }
            private set { SetProperty(ref _lastCheckDate, value); }
        }

        public bool IsDownloading {
            get { return _isDownloading; }
            private set { SetProperty(ref _isDownloading, value); }
        }

        public bool IsComplete {
            get { return _isComplete; }
            private set { SetProperty(ref _isComplete, value); }
        }

        public bool IsError {
            get { return _isError; }
            private set { SetProperty(ref _isError, value); }
        }

        public int DownloadProgress {
            get { return _downloadProgress; }
            private set { SetProperty(ref _downloadProgress, value); }
        }

        public ICommand CheckForNewVersionCommand {
            get { return _checkForNewVersionCommand; }
        }

        public ICommand DownloadOrInstallNewVersionCommand {
            get { return _downloadOrInstallNewVersionCommand; }
        }

        #endregion

        #region Methods

        public override async Task Load(bool refresh) {
            IsLoaded = false;
            Content = new UpdatePageView {
                DataContext = this,
            };

            // This holds the result of the service's most recent check; null means no version is
            // known yet, so a check is started below.
            var versionInfo = _updateService.LastCheckVersion;
            
            // The last check date is shown only when automatic checking is enabled. The
            // check-completed handler sets it without that condition.
            LastCheckDate = _updateService.AutocheckEnabled ? _updateService.LastCheckDate : (DateTime?)null;
            if (versionInfo != null) {
                var isOfflineAvailable = _updateService.IsOfflineAvailable(versionInfo.Version);
                Version = versionInfo.Version;
                ReleaseNotes = versionInfo.ReleaseNotes;
                IsNewVersionAvailable = true;
                // IsComplete here means the found version is already available offline.
                // DownloadOrInstallNewVersionExecute then offers installation instead of a
                // download.
                IsComplete = isOfflineAvailable;
            } else {
                // Start check for new version
                _updateService.ForceCheckForUpdates();
            }

            // UpdateServiceCheckComplitedEvent ignores events while IsLoaded is false, so a check
            // result raised before this line is dropped.
            IsLoaded = true;
            // Task.Delay(0) completes at once; the method does its work synchronously.
            await Task.Delay(0);
        }

        public override async Task Close() {
            // After these removals the page no longer reacts to check or download events. A later
            // Load on this instance would not see them, because only the constructor subscribes.
            WeakEventManager<IUpdateService, CheckForUpdateComplitedEventArgs>.RemoveHandler(_updateService, "CheckComplited", UpdateServiceCheckComplitedEvent);
            WeakEventManager<IUpdateService, DownloadVersionStartedEventArgs>.RemoveHandler(_updateService, "DownloadStarted", UpdateServiceDownloadStartedEvent);
            WeakEventManager<IUpdateService, DownloadVersionCompletedEventArgs>.RemoveHandler(_updateService, "DownloadCompleted", UpdateServiceDownloadFinishedEvent);
            WeakEventManager<IUpdateService, DownloadVersionProgressChangedEventArgs>.RemoveHandler(_updateService, "DownloadProgressChanged", UpdateServiceDownloadProgressChangedEvent);

            Content = null;
            IsLoaded = false;
            await Task.Delay(0);
        }

        private void CheckForNewVersionExecute() {
            _updateService.ForceCheckForUpdates();
        }

        /// <summary>
        /// This reads the cached check result again at execution time. If that version is already
        /// stored offline it goes to installation; otherwise it starts a download, whose progress
        /// and result come back through the download events.
        /// </summary>
        private async void DownloadOrInstallNewVersionExecute() {
            var versionInfo = _updateService.LastCheckVersion;
            if (versionInfo != null && _updateService.IsOfflineAvailable(versionInfo.Version)) {
                // Installation needs the application to shut down, so it runs only if the user
                // agrees; declining leaves the state unchanged.
                var isAccess = await _userInteractionService.ConfirmShutdownForInstallNewVersion(versionInfo.Version.ToString());
                if (isAccess) {
                    await _updateService.UpdateToLastVersionAsync();
                }
            } else {
                await _updateService.DownloadLastVersionAsync();
            }
        }

        private void UpdateServiceCheckComplitedEvent(object sender, CheckForUpdateComplitedEventArgs e) {
            // This skips results that arrive before Load has finished or after Close has run.
            if (!IsLoaded) {
                return;
            }

            // During a download a check result is ignored, so the version, release notes and
            // IsComplete shown for the running download are not overwritten.
            if (IsDownloading) {
                return;
            }

            IsNewVersionAvailable = e.Found;
            if (e.Found) {
                var versionInfo = e.NewVersion;
                Version = versionInfo.Version;
                ReleaseNotes = versionInfo.ReleaseNotes;

                var isOfflineAvailable = _updateService.IsOfflineAvailable(versionInfo.Version);
                IsComplete = isOfflineAvailable;
            } else {
                Version = new Version(0, 0, 0, 0);
                ReleaseNotes = String.Empty;

                IsComplete = false;
            }

            // A completed check clears an error flag left by an earlier failed download.
            IsError = false;
            LastCheckDate = _updateService.LastCheckDate;
        }

        private void UpdateServiceDownloadStartedEvent(object sender, DownloadVersionStartedEventArgs e) {
            // The progress is reset so a new download does not start from the previous run's
            // percentage.
            IsDownloading = true;
            DownloadProgress = 0;
        }

        private async void UpdateServiceDownloadFinishedEvent(object sender, DownloadVersionCompletedEventArgs e) {
            // After a download finishes, IsComplete and IsError are always opposite. On success
            // the user is asked to install now, and the downloaded file path goes to the
            // application service to start the update.
            IsComplete = e.Successed;
            IsError = !e.Successed;
            IsDownloading = false;
            if (e.Successed) {
                var versionInfo = e.VersionInfo;
                var version = versionInfo.Version;
                var isRunning = await _userInteractionService.ConfirmInstallNewVersion(version.ToString());
                if (isRunning) {
                    await _applicationService.StartApplicationUpdateAsync(e.FilePath);
                }
            }
        }

        #endregion
    }
}
