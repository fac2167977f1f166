/*
 * Backs one leased item in the WPF client's collection. It loads the lease into a
 * CatalogItemDescription model, mirrors that model's properties onto its own bindable properties,
 * and exposes commands for download, remove, stop, bind, unbind, open and view-info. Lease, cover,
 * bundle, download-error and key events are subscribed through WeakEventManager. The handlers
 * ignore events for other leases or catalogs and mostly end in UpdateStateAsync, which recomputes
 * the model state through LeaseViewModelExtension. Load, which goes through LoadThat, or
 * SetCatalogItemDescription must set the model before the commands are used. Close drops the
 * content and data-provider subscriptions, and Dispose drops all of them.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalraRex;
using Client.REST.Exceptions;
using Client.Wpf.Model;
using Client.Wpf.Navigator;
using Client.Wpf.Properties;
using Client.Wpf.View;
using Client.Windows.Common;
using Client.Windows.Common.ContentService;
using Client.Windows.Common.DataProviders;
using Client.Windows.Common.Services;
using MvvmCross.Platform;
using Portable.Logger;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Client.Wpf.ViewModel
{
    /// <summary>
    /// Page view model for one collection entry. _target selects between the lease-info page and
    /// the download-and-wait page, and the two differ in subscriptions, loading and navigation.
    /// </summary>
    public class CollectionItemViewModel : PageBaseViewModel, IDisposable
    {
        /// <summary>
        /// Matches the lease-info address. The lease_id group takes every non-whitespace character
        /// up to the end, so a path ending in leases/abc-1 gives the id abc-1.
        /// </summary>
        public static Regex UriRegex = new Regex(@"^lordarel://collection/leases/(?<lease_id>\S+)$");
        /// <summary>
        /// Matches the download-and-wait address, which must end with a slash. catalogId takes only
        /// word characters, so an id containing '-' fails to match and Load shows a not-found page.
        /// </summary>
        public static Regex UriRegexWait = new Regex(@"^lordarel://download/(?<catalogId>\w+)/$");

        /// <summary>
        /// Model behind this view model. It stays null until LoadThat with refresh false or
        /// SetCatalogItemDescription sets it, and both refuse to replace it once set. Event
        /// handlers return early while it is null.
        /// </summary>
        private CatalogItemDescription _catalogItemDescription;
        private readonly IContentClientService _contentClientService;
        private readonly IKeysService _keysService;
        private readonly IDataProviderService _dataProviderService;

        /// <summary>
        /// Fixed at construction. It decides which events the constructor subscribes, which branch
        /// Load takes, which view GetContent builds and whether UpdateStateAsync navigates on its
        /// own.
        /// </summary>
        private readonly CollectionItemViewTarget _target; 		
		/// <summary>
		/// Held by LoadThat while the model is being filled and by EventMonitorOnBundleChanged
		/// while progress is applied, so a bundle update waits for a load in progress.
		/// </summary>
		private readonly Mutex _init = new Mutex();
        private readonly Mutex _guard = new Mutex();
        /// <summary>
        /// Admits one bind or unbind at a time. BindWithKey and Unbind each take it and release it
        /// in a finally block.
        /// </summary>
        private readonly SemaphoreSlim _bindSemaphore = new SemaphoreSlim(1);

        private string _coverUrl;
        private string _coverTooltip;
        private string _keySn;
        private string _licenseStatus;
        private string _signatureStatus;
        private string _bundleStatus;
        private string _bindedWith;
        private bool _availableOffline;
        private ContentItemStateEnum _state;
        private int _downloadProgress;
        private bool _hasDownloadError;
        private bool _isUnbindable;
        private bool _isBindable;
        private bool _canDownload;
        private bool _canRemove;
        private string _ownerName;
        private string _authors;
        private string _publishingHouse;
        private string _annotation;
        private string _expirationDate;

        private ICommand _downloadCommand;
        private ICommand _removeCommand;
        private ICommand _stopCommand;
        private ICommand _bindCommand;
        private ICommand _unbindCommand;
        private ICommand _viewInfoCommand;
        private ICommand _closeCommand;
        private ICommand _openCommand;

        /// <summary>
        /// Flag that UpdateStateAsync flips from 0 to 1 with Interlocked.Exchange, so the bundle
        /// page is opened at most once per instance even when several state updates report
        /// Downloaded.
        /// </summary>
        private int _opened;
        /// <summary>
        /// Backing field for IsUndefinedProgress, which Load sets while it polls for the lease.
        /// </summary>
        private bool _isUndefinedProgress;
        private string _progressText;

        public CollectionItemViewModel()
            : base(new Uri("http://google.com"), null, null)
        {
            // design-time
        }

        /// <summary>
        /// Resolves the three services from the Mvx container and subscribes through
        /// WeakEventManager, so the event sources keep only weak references to this instance. Only
        /// the LeaseInfo target subscribes to lease, cover, bundle, download-error and bundle
        /// init/update events here; DownloadAndWait adds those in Load. Key added and removed
        /// events are subscribed for both targets.
        /// </summary>
        public CollectionItemViewModel(Uri uri, INavigator rootNavigator, IUserInteractionService userInteractionService, CollectionItemViewTarget target = CollectionItemViewTarget.LeaseInfo)
            : base(uri, rootNavigator, userInteractionService)
		{
            _target = target;

            // Starting state until a loaded lease and UpdateStateAsync replace it.
            _state = ContentItemStateEnum.NotDownloadedLocked;

            _contentClientService = Mvx.GetSingleton<IContentClientService>();
            _dataProviderService = Mvx.GetSingleton<IDataProviderService>();
            _keysService = Mvx.GetSingleton<IKeysService>();

            // The event monitor belongs to the shared content service, so every item view model
            // listens to the same sources and filters events by id itself.
            var eventMonitor = _contentClientService.EventMonitor;

            if (_target == CollectionItemViewTarget.LeaseInfo)
            {
                WeakEventManager<IContentServiceEventMonitor, LeaseChangedEventArgs>.AddHandler(eventMonitor, "LeaseChanged", EventMonitorOnLeaseChanged);
                WeakEventManager<IContentServiceEventMonitor, CoverUpdatedEventArgs>.AddHandler(eventMonitor, "CoverUpdated", EventMonitorOnCoverUpdated);
                WeakEventManager<IContentServiceEventMonitor, BundleChangedEventArgs>.AddHandler(eventMonitor, "BundleChanged", EventMonitorOnBundleChanged);
                WeakEventManager<IContentServiceEventMonitor, DownloadErrorEventArgs>.AddHandler(eventMonitor, "DownloadError", EventMonitorOnDownloadError);

                WeakEventManager<IObbetroDataProvider, BundleInitEventArgs>.AddHandler(_dataProviderService.ObbetroDataProvider, "OnBundleInit", ObbetroDataProvider_OnBundleInit);
                WeakEventManager<IObbetroDataProvider, BundleUpdatedEventArgs>.AddHandler(_dataProviderService.ObbetroDataProvider, "OnBundleUpdated", ObbetroDataProvider_OnBundleUpdated);
            }
			
            _isBindable = false;
            _isUnbindable = false;
            // Key events are wired for both targets because a key change can alter the model state
            // regardless of which page shows it.
            WeakEventManager<IKeysService, KeyAddedEventArgs>.AddHandler(_keysService, "KeyAdded", KeyServiceOnKeyAdded);
            WeakEventManager<IKeysService, KeyRemovedEventArgs>.AddHandler(_keysService, "KeyRemoved", KeyServiceOnKeyRemoved);

            // Each command receives only its execute delegate here; the handlers are async void
            // wrappers around the async operations below.
            _downloadCommand = new RelayCommand(DownloadExecute);
            _removeCommand = new RelayCommand(RemoveExecute);
            _viewInfoCommand = new RelayCommand(ViewInfoExecute);
            _bindCommand = new RelayCommand(BindExecute);
            _unbindCommand = new RelayCommand(UnbindExecute);
            _closeCommand = new RelayCommand(CloseExecute);
            _openCommand = new RelayCommand(OpenExecute);
            _stopCommand = new RelayCommand(StopExecute);
        }

        /// <summary>
        /// Unlike Close, this also removes the key-service handlers and the model's PropertyChanged
        /// handler. The model handler is removed only when a model was ever set.
        /// </summary>
        public void Dispose()
        {
            // отписываемся от любителей дёргать за ниточки
            if (_catalogItemDescription != null)
            {
                WeakEventManager<CatalogItemDescription, PropertyChangedEventArgs>.RemoveHandler(_catalogItemDescription, "PropertyChanged", _catalogItemDescription_PropertyChanged);
            }
            var eventMonitor = _contentClientService.EventMonitor;
            WeakEventManager<IContentServiceEventMonitor, LeaseChangedEventArgs>.RemoveHandler(eventMonitor, "LeaseChanged", EventMonitorOnLeaseChanged);
            WeakEventManager<IContentServiceEventMonitor, CoverUpdatedEventArgs>.RemoveHandler(eventMonitor, "CoverUpdated", EventMonitorOnCoverUpdated);
            WeakEventManager<IContentServiceEventMonitor, BundleChangedEventArgs>.RemoveHandler(eventMonitor, "BundleChanged", EventMonitorOnBundleChanged);
            WeakEventManager<IContentServiceEventMonitor, DownloadErrorEventArgs>.RemoveHandler(eventMonitor, "DownloadError", EventMonitorOnDownloadError);

            WeakEventManager<IObbetroDataProvider, BundleInitEventArgs>.RemoveHandler(_dataProviderService.ObbetroDataProvider, "OnBundleInit", ObbetroDataProvider_OnBundleInit);
            WeakEventManager<IObbetroDataProvider, BundleUpdatedEventArgs>.RemoveHandler(_dataProviderService.ObbetroDataProvider, "OnBundleUpdated", ObbetroDataProvider_OnBundleUpdated);

            WeakEventManager<IKeysService, KeyAddedEventArgs>.RemoveHandler(_keysService, "KeyAdded", KeyServiceOnKeyAdded);
            WeakEventManager<IKeysService, KeyRemovedEventArgs>.RemoveHandler(_keysService, "KeyRemoved", KeyServiceOnKeyRemoved);
        }

        /// <summary>
        /// Read-only access to the model. Several members below dereference it directly, so they
        /// require Load or SetCatalogItemDescription to have run first.
        /// </summary>
        public CatalogItemDescription CatalogItemDescription
        {
            get
            {
                return _catalogItemDescription;
            }
        }

        public override bool IsUseless
        {
            get { return true; }
        }

        /// <summary>
        /// Id and LeaseObject have private setters that are written only through the reflection
        /// copy, which matches model properties by name and type.
        /// </summary>
        public string Id { get; private set; }

        public Lease LeaseObject { get; private set; }
        
        /// <summary>
        /// Keys of the model's lease, or null when the model has no lease object. It reads
        /// CatalogItemDescription, so the model itself must already be set.
        /// </summary>
        public SoftwareKey[] LeaseKeys
        {
            get
            {
                if (CatalogItemDescription.LeaseObject != null)
                {
                    return CatalogItemDescription.LeaseObject.Keys;
                }
                return null;
            }
        }

        /// <summary>
        /// Catalog id of the model's lease, or an empty string when there is no lease object yet.
        /// </summary>
        public string CatalogId
        {
            get
            {
                if (CatalogItemDescription.LeaseObject != null)
                    return CatalogItemDescription.LeaseObject.Catalog.Id;
                return string.Empty;
            }
        }
  
        /// <summary>
        /// The private setters below raise change notification through SetProperty. They are also
        /// the targets that the reflection copy writes, so renaming one cuts its link to the model
        /// property of the same name.
        /// </summary>
        public string CoverUrl
        {
            get
            {
                return _coverUrl;
            }
            private set
            {
                SetProperty(ref _coverUrl, value);
            }
        }

        public string CoverTooltip
        {
            get
            {
                return _coverTooltip;
            }
            private set
            {
                SetProperty(ref _coverTooltip, value);
            }
        }


        /// <summary>
        /// Serial of the key the lease is bound with, copied from the model. Bind and
        /// EventMonitorOnLeaseChanged change the model's KeySn, and the mirror brings it here.
        /// </summary>
        public string KeySn
        {
            get
            {
                return _keySn;
            }
            private set
            {
                SetProperty(ref _keySn, value);
            }
        }

        public string LicenseStatus
        {
            get
            {
                return _licenseStatus;
            }
            private set
            {
                SetProperty(ref _licenseStatus, value);
            }
        }

        public string SignatureStatus
        {
            get
            {
                return _signatureStatus;
            }
            private set
            {
                SetProperty(ref _signatureStatus, value);
            }
        }

        public string BundleStatus
        {
            get
            {
                return _bundleStatus;
            }
            private set
            {
                SetProperty(ref _bundleStatus, value);
            }
        }

        public string BindedWith
        {
            get
            {
                return _bindedWith;
            }
            private set
            {
                SetProperty(ref _bindedWith, value);
            }
        }

        public bool AvailableOffline
        {
            get
            {
                return _availableOffline;
            }
            private set
            {
                SetProperty(ref _availableOffline, value);
            }
        }

        /// <summary>
        /// Mirrors the model's State. Download progress, binding and navigation decisions all read
        /// the model's State, not this copy.
        /// </summary>
        public ContentItemStateEnum State
        {
            get
            {
                return _state;
            }
            private set
            {
                SetProperty(ref _state, value);
            }
        }
		
		/// <summary>
		/// Text for the download-and-wait view. Load sets it before it polls for the lease.
		/// </summary>
		public string ProgressText
        {
            get { return _progressText; }
            set { SetProperty(ref _progressText, value); }
        }

        /// <summary>
        /// True while Load polls for and loads the lease. It is cleared just before the download
        /// starts.
        /// </summary>
        public bool IsUndefinedProgress
        {
            get { return _isUndefinedProgress; }
            set { SetProperty(ref _isUndefinedProgress, value); }
        }

        /// <summary>
        /// Filled from the bundle download status in EventMonitorOnBundleChanged, and only while
        /// the model is Downloading or Queued.
        /// </summary>
        public int DownloadProgress
        {
            get
            {
                return _downloadProgress;
            }
            private set
            {
                SetProperty(ref _downloadProgress, value);
            }
        }

        /// <summary>
        /// Set by a download error for this catalog. A bundle init or a progress update clears it.
        /// </summary>
        public bool HasDownloadError
        {
            get { return _hasDownloadError; }
            private set { SetProperty(ref _hasDownloadError, value); }
        }

        public bool IsUnbindable
        {
            get
            {
                return _isUnbindable;
            }
            private set
            {
                SetProperty(ref _isUnbindable, value);
            }
        }

        public bool IsBindable
        {
            get
            {
                return _isBindable;
            }
            private set
            {
                SetProperty(ref _isBindable, value);
            }
        }

        /// <summary>
        /// CanDownload and CanRemove have public setters, so the reflection copy and the property
        /// mirror can write them from the model like the private ones.
        /// </summary>
        public bool CanDownload
        {
            get { return _canDownload; }
            set { SetProperty(ref _canDownload, value); }
        }
        public bool CanRemove
        {
            get { return _canRemove; }
            set { SetProperty(ref _canRemove, value); }
        }

        public string OwnerName
        {
            get
            {
                return _ownerName;
            }
            private set
            {
                SetProperty(ref _ownerName, value);
            }
        }

        public string Authors
        {
            get
            {
                return _authors;
            }
            private set
            {
                SetProperty(ref _authors, value);
            }
        }

        public string PublishingHouse
        {
            get
            {
                return _publishingHouse;
            }
            private set
            {
                SetProperty(ref _publishingHouse, value);
            }
        }

        public string Annotation
        {
            get
            {
                return _annotation;
            }
            private set
            {
                SetProperty(ref _annotation, value);
            }
        }

        public string ExpirationDate
        {
            get
            {
                return _expirationDate;
            }
            private set
            {
                SetProperty(ref _expirationDate, value);
            }
        }
        

        public ICommand DownloadCommand
        {
            get { return _downloadCommand; }
        }
        /// <summary>
        /// Starts with the max-devices text. When the lease has keys, it appends the unbind hint
        /// with the device names quoted and joined: keys on devices A and B give "A", "B" in the
        /// format string. Because LeaseKeys.Length is read, the model's lease object must be set.
        /// </summary>
        public string GetLockedMessage()
        {
            var builder = new StringBuilder(Strings.ThisContentBoundOnMaxCountOfDevices);
            if (LeaseKeys.Length != 0)
            {
                var joinedDeviceNames = string.Join(", ", from k in LeaseKeys select $"\"{k.DeviceName}\"");
                var unlockMsg = string.Format(Strings.ForUnlockThisContentUnbindAndRefreshCollection, joinedDeviceNames);
                builder.AppendFormat(" {0}", unlockMsg);
            }
            return builder.ToString();
        }
        /// <summary>
        /// Wraps DownloadContent for the command. The bool result is dropped because failures have
        /// already been shown to the user.
        /// </summary>
        private async void DownloadExecute(object o)
        {
            await DownloadContent();
        }

        public ICommand RemoveCommand
        {
            get { return _removeCommand; }
        }
        /// <summary>
        /// Asks the lease provider to mark this lease unavailable, using the model id. Any failure
        /// is logged and reported in a message box.
        /// </summary>
        private async void RemoveExecute(object o)
        {
            try
            {
                await _contentClientService.LeaseProvider.SetLeaseAvailable(_catalogItemDescription.Id, false);
            }
            catch (Exception e)
            {
                Log.Error("Remove error: {0}", e.Message);
                UserInteractionService.ShowMessageAsync(Strings.DialogMessageCaption, Strings.DialogMessageCantBind).Wait();
            }
        }

        public ICommand StopCommand
        {
            get { return _stopCommand; }
        }
        /// <summary>
        /// Stopping goes through the same path as removing and sets the lease unavailable.
        /// </summary>
        private async void StopExecute(object o)
        {
            RemoveExecute(o);
        }

        public ICommand BindCommand
        {
            get { return _bindCommand; }
        }
        /// <summary>
        /// The bool result of Bind is dropped; Bind shows its own failure messages.
        /// </summary>
        private async void BindExecute(object o)
        {
            await Bind();
        }

        public ICommand UnbindCommand
        {
            get { return _unbindCommand; }
        }
        private async void UnbindExecute(object o)
        {
            await Unbind();
        }

        public ICommand ViewInfoCommand
        {
            get { return _viewInfoCommand; }
        }
        /// <summary>
        /// Refreshes the model state first so the info page opens with current values, then
        /// navigates to this item's own Uri in the current target.
        /// </summary>
        private async void ViewInfoExecute(object o)
        {
            if (_catalogItemDescription == null)
                throw new InvalidOperationException("Элемент класса не инициализирован. Для этого необходимо вызывать либо Load либо SetCatalogItemDescription");
            await UpdateStateAsync();
            
            if (RootNavigator != null)
                await RootNavigator.GoTo(Uri, NavigationTarget.Self);
        }

        public ICommand CloseCommand
        {
            get { return _closeCommand; }
        }
        private async void CloseExecute(object o)
        {
            await Close();
        }

        public ICommand OpenCommand
        {
            get { return _openCommand; }
        }
        /// <summary>
        /// A Downloaded item opens the bundle page for its catalog. If that navigation throws, an
        /// error is shown without awaiting it and the navigator steps back once when it can. A
        /// NotDownloaded item asks for confirmation and then starts the download. Every other state
        /// does nothing.
        /// </summary>
        private async void OpenExecute(object o)
        {
            if (CatalogItemDescription.State == ContentItemStateEnum.Downloaded)
            {
                try
                {
                    if (RootNavigator != null)
                        await RootNavigator.GoTo(new Uri(string.Format("{0}://catalog/{1}/bundle/", "lordarel", _catalogItemDescription.CatalogId)), NavigationTarget.Self);
                }
                catch (Exception e)
                {
                    Log.Error("Open error: {0}", e.Message);
                    UserInteractionService.ShowMessageAsync(Strings.ErrorPageViewCaptionError, Strings.ErrorMessageResourceLoadError).ConfigureAwait(false);
                    if (RootNavigator.CanGoBack)
                        await RootNavigator.GoBack();
                    return;
                }
            }
            else if ((CatalogItemDescription.State == ContentItemStateEnum.NotDownloaded) &&
                (await UserInteractionService.Confirm(Strings.DialogConfirmCaption, Strings.DialogConfirmDownloadContent)))
            {
                DownloadExecute(null);
            }
        }

        /// <summary>
        /// Both branches end by setting IsLoaded. In DownloadAndWait the work is queued on the
        /// dispatcher, so Load returns and sets IsLoaded before the lease has been found.
        /// </summary>
        public override async Task Load(bool refresh = false)
        {
            switch (_target)
            {
                case CollectionItemViewTarget.LeaseInfo:
                default:
                    {
                        // The lease id comes from the address. A lease the provider does not
                        // return makes Load throw InvalidOperationException, while an address that
                        // does not match shows a not-found page instead.
                        var match = UriRegex.Match(Uri.ToString());
                        if (match.Success)
                        {
                            var leaseId = match.Groups["lease_id"].Value;
                            var lease = await _contentClientService.LeaseProvider.Get(leaseId);
                            await LoadLease(lease ?? throw new InvalidOperationException(), refresh);
                        }
                        else
                        {
                            Content = new ErrorPageView(Strings.ErrorMessageResourceNotFound);
                        }
                    }
                    break;
                case CollectionItemViewTarget.DownloadAndWait:
                    // Runs on the UI dispatcher, and the BeginInvoke result is not awaited.
                    // Exceptions inside the polling and download steps are caught and turned into
                    // a not-found page.
                    Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
                     {
                         var match = UriRegexWait.Match(Uri.ToString());

                         if (match.Success)
                         {
                             var catalogId = match.Groups["catalogId"].Value;

                             var eventMonitor = _contentClientService.EventMonitor;
                             // On a first load this adds the event subscriptions the constructor
                             // skipped for this target. A refresh keeps the existing ones so they
                             // are not added twice.
                             if (!refresh)
                             {
                                 WeakEventManager<IContentServiceEventMonitor, LeaseChangedEventArgs>.AddHandler(eventMonitor, "LeaseChanged", EventMonitorOnLeaseChanged);
                                 WeakEventManager<IContentServiceEventMonitor, CoverUpdatedEventArgs>.AddHandler(eventMonitor, "CoverUpdated", EventMonitorOnCoverUpdated);
                                 WeakEventManager<IContentServiceEventMonitor, BundleChangedEventArgs>.AddHandler(eventMonitor, "BundleChanged", EventMonitorOnBundleChanged);
                                 WeakEventManager<IContentServiceEventMonitor, DownloadErrorEventArgs>.AddHandler(eventMonitor, "DownloadError", EventMonitorOnDownloadError);
                                 WeakEventManager<IObbetroDataProvider, BundleInitEventArgs>.AddHandler(_dataProviderService.ObbetroDataProvider, "OnBundleInit", ObbetroDataProvider_OnBundleInit);
                                 WeakEventManager<IObbetroDataProvider, BundleUpdatedEventArgs>.AddHandler(_dataProviderService.ObbetroDataProvider, "OnBundleUpdated", ObbetroDataProvider_OnBundleUpdated);
                             }

                             IsUndefinedProgress = true;
                             ProgressText = "Пожалуйста, подождите, идёт загрузка книги.";

                             try
                             {
                                 // Polls at most five times, 500 ms apart. Each pass forces a
                                 // profile refresh when someone is signed in, reloads all leases
                                 // and takes the first lease for catalogId. If it is found on the
                                 // third pass, the loop breaks with attemptCount at 3. If it is
                                 // never found, the loop waits after passes 1 to 4, about 2 s in
                                 // all, and ends after pass 5 when the count reaches 0.
                                 const int waitForAttemptMs = 500;
                                 int attemptCount = 5;
                                 Lease suitableLease;

                                do
                                {
                                    var liveProfile = _contentClientService.AuthorizationProvider.Profile;
                                    if (liveProfile != null)
                                    {
                                        await _contentClientService.ProfileProvider.ForceUpdate(liveProfile.AccountId);
                                    }

                                    var leases = await _contentClientService.LeaseProvider.Get();

                                     suitableLease = (from lease in leases
                                                      where lease.Catalog.Id == catalogId
                                                      select lease).FirstOrDefault();

                                     if (suitableLease != null)
                                         break;
                                     if (--attemptCount > 0)
                                         await Task.Delay(waitForAttemptMs);
                                 } while (attemptCount > 0);

                                 // When a lease is found, the collection page is reset, the lease
                                 // is loaded, the spinner stops and the bind-and-download path
                                 // runs. A false result, for example no usable key or a failed
                                 // availability call, replaces the page with a not-found view.
                                 if (suitableLease != null)
                                 {
                                     CollectionPageViewModel.ResetCollection();
                                     await LoadLease(suitableLease, refresh);
                                     IsUndefinedProgress = false;
                                     var isSuccess = await DownloadContent();
                                     if (!isSuccess)
                                     {
                                         Content = new ErrorPageView(Strings.ErrorMessageResourceNotFound);
                                     }
                                 }
                                 else
                                 {
                                     Content = new ErrorPageView(Strings.ErrorMessageResourceNotFound);
                                 }
                             }
                             catch (Exception e)
                             {
                                 Log.Error("Collection item load error: {0}", e.Message);
                                 Content = new ErrorPageView(Strings.ErrorMessageResourceNotFound);
                             }
                         }
                         else
                         {
                             Content = new ErrorPageView(Strings.ErrorMessageResourceNotFound);
                         }
                     }));
                    break;
            }

            IsLoaded = true;
        }

        /// <summary>
        /// Loads the model and then recomputes its state. An exception from either step is logged
        /// and replaces the page with a load-error view instead of propagating to Load.
        /// </summary>
        private async Task LoadLease(Lease lease, bool refresh)
        {
            try
            {
                await LoadThat(lease, refresh);
                await UpdateStateAsync();
            }
            catch (Exception e)
            {
                Log.Error("Collection item load error: {0}", e.Message);
                Content = new ErrorPageView(Strings.ErrorMessageResourceLoadError);
            }
        }
        /// <summary>
        /// вмещает неинтерефесную логику работы с моделью
        /// </summary>
        /// <param name="lease"></param>
        /// <param name="refresh"></param>
        /// <returns></returns>
        public async Task LoadThat(Lease lease, bool refresh)
        {
            // With refresh true, the existing model is reused and must exist. With refresh false,
            // the model is created once in the NotDownloadedLocked state and subscribed, so its
            // later changes are mirrored onto this view model.
            if (refresh)
            {
                if (_catalogItemDescription == null)
                    throw new InvalidOperationException("_catalogItemDescription not initilized");
            }
            else
            {
                if (_catalogItemDescription != null)
                    throw new InvalidOperationException("_catalogItemDescription already initilized");
                _catalogItemDescription = new CatalogItemDescription(lease, ContentItemStateEnum.NotDownloadedLocked);
                WeakEventManager<CatalogItemDescription, PropertyChangedEventArgs>.AddHandler(_catalogItemDescription, "PropertyChanged", _catalogItemDescription_PropertyChanged);
            }

            // The mutex keeps EventMonitorOnBundleChanged from applying progress while LoadAsync
            // fills the model. Errors from LoadAsync are logged and swallowed, so callers go on
            // with whatever was filled.
            _init.WaitOne();
            try
            {
                await LeaseViewModelExtension.LoadAsync(lease, _catalogItemDescription, true);
                return;
            }
            catch (Exception e)
            {
                Log.Error("Collection item load error: {0}", e.Message);
                return;
            }
            finally
            {
                _init.ReleaseMutex();
            }
        }
		
		/// <summary>
		/// Sets an already built model instead of loading one. After subscribing, it copies each
		/// public model property whose name and type match a writable property here. A string KeySn
		/// on the model fills KeySn here; a property missing here or of a different type is
		/// skipped.
		/// </summary>
		public void SetCatalogItemDescription(CatalogItemDescription catalogItemDescription)
        {
            if (catalogItemDescription == null)
                throw new ArgumentNullException("catalogItemDescription");
            if (_catalogItemDescription != null)
                throw new InvalidOperationException("_catalogItemDescription already initilized");

            _catalogItemDescription = catalogItemDescription;
            WeakEventManager<CatalogItemDescription, PropertyChangedEventArgs>.AddHandler(_catalogItemDescription, "PropertyChanged", _catalogItemDescription_PropertyChanged);

            foreach (var targetProperty in catalogItemDescription.GetType().GetProperties())
            {
                var sourceProperty = GetType().GetProperty(targetProperty.Name);
                if (sourceProperty != null &&
                    sourceProperty.PropertyType == targetProperty.PropertyType &&
                    sourceProperty.CanWrite)
                {
                    var value = targetProperty.GetValue(catalogItemDescription);
                    sourceProperty.SetValue(this, value);
                }
            }
        }

        /// <summary>
        /// Picks the page view for _target and makes this instance its DataContext. An unknown
        /// target throws InvalidEnumArgumentException.
        /// </summary>
        protected override object GetContent()
        {
            switch (_target)
            {
                case CollectionItemViewTarget.LeaseInfo:
                    return new CollectionItemPageView { DataContext = this };
                case CollectionItemViewTarget.DownloadAndWait:
                    return new CollectionItemWaitPageView { DataContext = this };
                default:
                    throw new InvalidEnumArgumentException();
            }
        }

        /// <summary>
        /// Returns an empty string when the catalog has no options at all. Otherwise it returns the
        /// Value of the first option whose Key equals id.
        /// </summary>
        private string GetCatalogProperty(Catalog catalog, string id)
        {
            if (catalog.Options == null)
                return string.Empty;

            return catalog.Options.FirstOrDefault(o => o.Key == id).Value;
        }

        /// <summary>
        /// Removes the content and data-provider handlers; key handlers and the model handler stay
        /// until Dispose. It then clears the content and raises Closed. The zero delay only keeps
        /// the method awaitable.
        /// </summary>
        public override async Task Close()
        {
            var eventMonitor = _contentClientService.EventMonitor;
            var dataProvider = _dataProviderService.ObbetroDataProvider;

            WeakEventManager<IContentServiceEventMonitor, LeaseChangedEventArgs>.RemoveHandler(eventMonitor, "LeaseChanged", EventMonitorOnLeaseChanged);
            WeakEventManager<IContentServiceEventMonitor, CoverUpdatedEventArgs>.RemoveHandler(eventMonitor, "CoverUpdated", EventMonitorOnCoverUpdated);
            WeakEventManager<IContentServiceEventMonitor, BundleChangedEventArgs>.RemoveHandler(eventMonitor, "BundleChanged", EventMonitorOnBundleChanged);
            WeakEventManager<IContentServiceEventMonitor, DownloadErrorEventArgs>.RemoveHandler(eventMonitor, "DownloadError", EventMonitorOnDownloadError);

            WeakEventManager<IObbetroDataProvider, BundleInitEventArgs>.RemoveHandler(dataProvider, "OnBundleInit", ObbetroDataProvider_OnBundleInit);
            WeakEventManager<IObbetroDataProvider, BundleUpdatedEventArgs>.RemoveHandler(dataProvider, "OnBundleUpdated", ObbetroDataProvider_OnBundleUpdated);

            IsLoaded = false;
            Content = null;
            OnClosed(new ResourceClosedEventArgs(this));
            await Task.Delay(0);
        }

        /// <summary>
        /// Runs under _bindSemaphore, shared with Unbind. If the model already has a key serial,
        /// that serial is returned and no server call is made. Otherwise the lease is bound to
        /// keySn and keySn is returned. Server errors are logged and rethrown so Bind can translate
        /// them.
        /// </summary>
        public async Task<String> BindWithKey(String keySn)
        {
            await _bindSemaphore.WaitAsync();

            try
            {
                if (this.CatalogItemDescription.KeySn != null)
                    return this.CatalogItemDescription.KeySn;

                try
                {
                    await _contentClientService.LeaseProvider.Bind(_catalogItemDescription.Id, keySn);
                    return keySn;
                }
                catch (Exception e)
                {
                    Log.Error("Bind error: {0}",e.Message);
                    throw;
                }
            }
            finally
            {
                _bindSemaphore.Release();
            }
        }
        /// <summary>
        /// Returns false only when no key is found or a non-REST error occurs. A model that already
        /// has a key, a successful bind and a REST error that was shown all return true, so
        /// DownloadContent then goes on to set the lease available.
        /// </summary>
        private async Task<bool> Bind()
        {
            if (_catalogItemDescription == null)
                throw new InvalidOperationException("Элемент класса не инициализирован. Для этого необходимо вызывать либо Load либо SetCatalogItemDescription");

            if (_catalogItemDescription.KeySn == null)
            {
                // Этот ключ был при запросе лицензии -- хороший вариант
                var key = await _keysService.FindAcceptableKey(LeaseKeys);
                if (key == null)
                {
                    // Любой ключ -- возможно не такой красивый вариант, сработает если уже
                    // залицензировано максимальное количество устройств
                    key = await _keysService.FindAcceptableKey(null);
                    // With no key found in either lookup, the user is told and the bind ends with
                    // false before any server call.
                    if (key == null)
                    {
                        await UserInteractionService.ShowMessageAsync(Strings.DialogMessageCaption,
                            Strings.DialogMessageNoKeys);
                        return false;
                    }
                }

                    try
                    {
                        // Writing the result to the model raises PropertyChanged, and the mirror
                        // handler copies KeySn onto this view model.
                        _catalogItemDescription.KeySn = await BindWithKey(key.Number);
                    }
                    catch (ClientRestBaseException internalClientExeption)
                    {
                        // REST Exceptions handled with server error code
                        var errorToShow = internalClientExeption.Message;
                        // The inner ClientRestException's ServerCode is used as a key into
                        // ServerErrorStrings. A local text, when one is found, replaces the
                        // exception message.
                        var fallbackClientException = internalClientExeption.InnerException as ClientRestException;
                        if (fallbackClientException != null)
                        {
                            var serverCode = fallbackClientException.ServerCode;
                            if (!string.IsNullOrEmpty(serverCode))
                            {
                                var localMessage = ServerErrorStrings.ResourceManager.GetString(serverCode);
                                if (!string.IsNullOrEmpty(localMessage))
                                {
                                    errorToShow = localMessage;
                                }
                                // For this server code, when the lease already holds MaxKeys keys
                                // (for example 2 of 2), the locked message listing those devices
                                // is shown. Otherwise the unbind hint is shown alone, or appended
                                // to the local text.
                                if (serverCode == "NP001")
                                {
                                    // Exception too many devices
                                    if (CatalogItemDescription.LeaseObject.MaxKeys == CatalogItemDescription.LeaseObject.Keys.Length)
                                    {
                                        errorToShow = GetLockedMessage();
                                    }
                                    else
                                    if (string.IsNullOrEmpty(localMessage))
                                    {
                                        errorToShow = Strings.ForUnlockThisContentUnbindAndRefreshCollection_Perhaps;
                                    }
                                    else
                                    {
                                        var sb = new StringBuilder(localMessage);
                                        // localMessage is non-empty in this branch, so its last
                                        // character exists. A period is added only when missing,
                                        // so "Limit reached" becomes "Limit reached. " followed by
                                        // the hint.
                                        if (sb[sb.Length-1] != '.')
                                        {
                                            sb.Append(".");
                                        }
                                        sb.AppendFormat(" {0}", Strings.ForUnlockThisContentUnbindAndRefreshCollection_Perhaps);
                                        errorToShow = sb.ToString();
                                    }
                                }
                            }
                        }
                        // Shown without awaiting; execution falls through to return true.
                        UserInteractionService.ShowMessageAsync(Strings.DialogMessageCaption, errorToShow);
                    }
                    catch (Exception ex)
                    {
                        // For non-REST failures the inner exception's message, when there is one,
                        // replaces the outer one in the text shown.
                        var message = string.Format("{0}:\n{1}", Strings.DialogMessageCantDownload, ex.Message);
                        if (ex.InnerException != null)
                            message = string.Format("{0}:\n{1}", Strings.DialogMessageCantDownload, ex.InnerException.Message);
                        UserInteractionService.ShowMessageAsync(Strings.DialogMessageCaption, message);
                        return false;
                    }
            }
            return true;
        }

        /// <summary>
        /// Takes the same semaphore as BindWithKey. It does nothing when the model has no key
        /// serial or is not unbindable. Otherwise it shows Queued while the request runs. On
        /// failure the earlier state is restored and the error shown; on success the state stays
        /// Queued here until an event or UpdateStateAsync changes it.
        /// </summary>
        public async Task Unbind()
        {
            if (_catalogItemDescription == null)
                throw new InvalidOperationException("Элемент класса не инициализирован. Для этого необходимо вызывать либо Load либо SetCatalogItemDescription");

            await _bindSemaphore.WaitAsync();

            try
            {
                if (_catalogItemDescription.KeySn == null)
                    return;
                    
                if (CatalogItemDescription.IsUnbindable)
                {
                    // Saved before switching to Queued so that both error paths can put the
                    // previous state back.
                    var currentState = _catalogItemDescription.State;
                    try
                    {
                        _catalogItemDescription.State = ContentItemStateEnum.Queued;
                        await _contentClientService.LeaseProvider.Unbind(_catalogItemDescription.Id, CatalogItemDescription.KeySn);
                        return;
                    }
                    catch (ClientRestBaseException internalClientExeption)
                    {
                        // REST Exceptions handled with server error code
                        var errorToShow = internalClientExeption.Message;
                        var fallbackClientException = internalClientExeption.InnerException as ClientRestException;
                        if (fallbackClientException != null)
                        {
                            var serverCode = fallbackClientException.ServerCode;
                            if (!string.IsNullOrEmpty(serverCode))
                            {
                                // Same server-code lookup as in Bind, but with no special case for
                                // any code.
                                var localMessage = ServerErrorStrings.ResourceManager.GetString(serverCode);
                                if (!string.IsNullOrEmpty(localMessage))
                                {
                                    errorToShow = localMessage;
                                }
                            }
                        }
                        UserInteractionService.ShowMessageAsync(Strings.DialogMessageCaption, errorToShow);
                        _catalogItemDescription.State = currentState;
                        return;
                    }
                    catch (Exception e)
                    {
                        var message = string.Format("{0}:\n{1}", Strings.DialogMessageCantBind, e.Message);
                        if (e.InnerException != null)
                            message = string.Format("{0}:\n{1}", Strings.DialogMessageCantBind, e.InnerException.Message);
                        Log.Error("Unbind error: {0}", message);
                        UserInteractionService.ShowMessageAsync(Strings.DialogMessageCaption, message);
                        _catalogItemDescription.State = currentState;
                        return;
                    }
                }
            }
            finally
            {
                _bindSemaphore.Release();
            }
        }

        /// <summary>
        /// Copies the changed model property onto the property of the same name here, on the UI
        /// thread. Events raised off that thread are queued with BeginInvoke, and those on it run
        /// inline. Because the value is read inside the action, a queued copy uses whatever the
        /// model holds when it runs. Names with no writable match of equal type are ignored, and
        /// setter failures are only logged.
        /// </summary>
        private void _catalogItemDescription_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Action invokeAction = () =>
            {
                var catalogItemDescription = (CatalogItemDescription)sender;
                var sourceProperty = catalogItemDescription.GetType().GetProperty(e.PropertyName);
                var value = sourceProperty.GetValue(catalogItemDescription);
                var targetProperty = this.GetType().GetProperty(e.PropertyName);
                if (targetProperty == null ||
                    targetProperty.PropertyType != sourceProperty.PropertyType ||
                    !targetProperty.CanWrite)
                    return;
                try
                {
                    targetProperty.SetValue(this, value);
                }
                catch (Exception ex)
                {                    
                    Log.Error(String.Format("CatalogItemDescription_PropertyChanged Error {0} {1}", ex.Message, ex.StackTrace));
                }
            };
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(invokeAction);
            }
            else
            {
                invokeAction();
            }
        }
		
		#region Lease changed
        /// <summary>
        /// A removed or added key triggers a state recomputation, provided a model exists.
        /// </summary>
        private async void KeyServiceOnKeyRemoved(object sender, KeyRemovedEventArgs ea)
        {
            if (_catalogItemDescription == null)
                return;
            await UpdateStateAsync();
        }
        private async void KeyServiceOnKeyAdded(object sender, KeyAddedEventArgs ea)
        {
            if (_catalogItemDescription == null)
                return;
            await UpdateStateAsync();
        }
        /// <summary>
        /// For each changed lease with this model's id, it picks an acceptable key from that
        /// lease's keys, with null clearing KeySn. It resets State to NotDownloaded or Unsupported
        /// depending on Windows platform support, copies AvailableOffline and the lease object,
        /// then recomputes the state, which may move it past NotDownloaded.
        /// </summary>
        private async void EventMonitorOnLeaseChanged(object sender, LeaseChangedEventArgs leaseChangedEventArgs)
        {
            if (_catalogItemDescription == null)
                return;
            Log.Debug("lease changed {0}", leaseChangedEventArgs.Leases.Count());
            foreach (var lease in leaseChangedEventArgs.Leases)
            {
                if (lease.Id != _catalogItemDescription.Id)
                    continue;

                var key = await _keysService.FindAcceptableKey(lease.Keys);

                _catalogItemDescription.KeySn = (key == null) ? null : key.Number;
                var state = CatalogExtension.IsWindowsPlatformSupported(lease.Catalog) ? ContentItemStateEnum.NotDownloaded : ContentItemStateEnum.Unsupported;
                _catalogItemDescription.State = state;
                _catalogItemDescription.AvailableOffline = lease.AvailableOffline;
                _catalogItemDescription.UpdateLeaseObject(lease);

                await UpdateStateAsync();
            }
        }
        /// <summary>
        /// Only raises the error flag for this catalog and logs the message; the model state is
        /// left as it is.
        /// </summary>
        private async void EventMonitorOnDownloadError(object sender, DownloadErrorEventArgs ea)
        {
            if (_catalogItemDescription == null)
                return;
            if (ea.CatalogId != _catalogItemDescription.CatalogId)
                return;
            HasDownloadError = true;
            Log.Error("Download Error: {0} {1}", ea.CatalogId, ea.Message);
        }
        /// <summary>
        /// Fetches a fresh cover URL for this catalog into the model, and the PropertyChanged
        /// mirror carries it to CoverUrl. Fetch errors are only logged.
        /// </summary>
        private async void EventMonitorOnCoverUpdated(object sender, CoverUpdatedEventArgs coverUpdatedEventArgs)
        {
            if (_catalogItemDescription == null)
                return;
            if (coverUpdatedEventArgs.CatalogId != _catalogItemDescription.CatalogId)
            {
                return;
            }
            try
            {
                Log.Trace("cover update catalog {0}", coverUpdatedEventArgs.CatalogId);
                _catalogItemDescription.CoverUrl = await _contentClientService.CatalogProvider.GetCoverUrl(_catalogItemDescription.CatalogId);
            }
            catch (Exception ex)
            {
                Log.Error("Cover update error: {0}", ex.Message);
            }
        }
        /// <summary>
        /// Applies progress only while the model is Downloading or Queued, and the first update
        /// moves a Queued model to Downloading. In every other state the event is ignored. The
        /// mutex waits for any LoadThat in progress.
        /// </summary>
        private async void EventMonitorOnBundleChanged(object sender, BundleChangedEventArgs bundleChangedEventArgs)
        {
            if (_catalogItemDescription == null)
                return;
            if (bundleChangedEventArgs.CatalogId != _catalogItemDescription.CatalogId)
                return;
            _init.WaitOne();
            try
            {
                if (_catalogItemDescription.State == ContentItemStateEnum.Downloading ||
                _catalogItemDescription.State == ContentItemStateEnum.Queued)
                {
                    _catalogItemDescription.State = ContentItemStateEnum.Downloading;
                    DownloadProgress = bundleChangedEventArgs.Bundle.DownloadStatus.Progress;
                    BundleStatus = BundleDownloadStatusHelper.ToStatusString(bundleChangedEventArgs.Bundle.DownloadStatus);
                    HasDownloadError = false;
                }
            }
            finally
            {
                _init.ReleaseMutex();
            }
        }
        /// <summary>
        /// A bundle created for this catalog clears the error flag and recomputes the state.
        /// </summary>
        private async void ObbetroDataProvider_OnBundleInit(object sender, BundleInitEventArgs e)
        {
            if (_catalogItemDescription == null)
                return;
            if (e.Bundle.Catalog.Id != _catalogItemDescription.CatalogId)
                return;
            Log.Debug("bundle init catalog {0}", e.Bundle.Catalog.Id);
            HasDownloadError = false;
            await UpdateStateAsync();
        }
        /// <summary>
        /// Any bundle update for this catalog recomputes the state; in DownloadAndWait mode this is
        /// what can reach Downloaded and open the book.
        /// </summary>
        private async void ObbetroDataProvider_OnBundleUpdated(object sender, BundleUpdatedEventArgs e)
        {
            if (_catalogItemDescription == null)
                return;
            if (e.CatalogId != _catalogItemDescription.CatalogId)
                return;
            Log.Debug("bundle updated catalog {0}", e.CatalogId);
            await UpdateStateAsync();
        }
        #endregion
        /// <summary>
        /// Попытка бинда 
        /// </summary>
        private async Task<bool> DownloadContent()
        {
            // Downloading means binding and then marking the lease available. The second step is
            // skipped when Bind returns false, and a failure in it is shown to the user and
            // reported as false.
            var isBound = await Bind();
            if (!isBound)
                return false;
            try
            {
                await _contentClientService.LeaseProvider.SetLeaseAvailable(_catalogItemDescription.Id, true);
            }
            catch (Exception e)
            {
                var targetMessage = string.Format("{0}\n{1}", Strings.DialogMessageCantDownload, e.Message);
                Log.Error("Set lease available error: {0}", targetMessage);
                UserInteractionService.ShowMessageAsync(Strings.DialogMessageCaption, targetMessage);
                return false;
            }
            return true;
        }

        /// <summary>
        /// реализация потока состояний
        /// </summary>
        /// <returns></returns>
        public async Task UpdateStateAsync()
        {
            // Does nothing before the model is set. LeaseViewModelExtension recomputes the state.
            // In DownloadAndWait mode a Downloaded result queues navigation to this catalog's
            // bundle page on the dispatcher.
            if (_catalogItemDescription == null)
                return;

            await LeaseViewModelExtension.UpdateStateAsync(_catalogItemDescription);

            if (_target == CollectionItemViewTarget.DownloadAndWait &&
                _catalogItemDescription.State == ContentItemStateEnum.Downloaded)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
                {
                    // Only the first caller proceeds. Exchange returns the old value, so the
                    // change from 0 to 1 goes on, and every later call sees 1 and returns.
                    if (Interlocked.Exchange(ref _opened, 1) != 0)
                        return;

                    string errorText = null;
                    try
                    {
                        await RootNavigator.GoTo(new Uri(string.Format("{0}://catalog/{1}/bundle/", "lordarel", _catalogItemDescription.CatalogId)), NavigationTarget.Self);
                    }
                    catch (Exception e)
                    {
                        errorText = Strings.ErrorMessageResourceLoadError;
                        Log.Error(e.ToString());
                    }
                    // When navigation fails, the error is shown and the navigator steps back up to
                    // two pages, each step only while CanGoBack is true.
                    if (errorText != null)
                    {
                        await UserInteractionService.ShowMessageAsync(Strings.ErrorPageViewCaptionError, errorText);
                        if (RootNavigator.CanGoBack)
                            await RootNavigator.GoBack();
                        if (RootNavigator.CanGoBack)
                            await RootNavigator.GoBack();
                    }
                }));
            }
        }
    }
}
