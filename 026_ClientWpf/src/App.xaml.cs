/*
 * Runs the WPF client's start-up, service wiring and shutdown. Start-up happens in two stages.
 * App_OnStartup installs logging, exception hooks, thread-pool minimums and a settings upgrade.
 * Then the first Activated event that has a MainWindow runs DoSetup, which initializes MvvmCross,
 * registers common services, starts background services, binds the main view model and starts the
 * app. The _waitForInitComlited task links these stages: SetupServices completes it, and SetupUi
 * waits on it plus session restore before initializing the view model and checking for updates.
 * Proxy events and settings changes later reapply proxy, slate-mode and caching-server
 * configuration, and close requests are routed to the main view model.
 */
namespace Client.Wpf
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Client.ApplicationSetup;
    using Client.ApplicationSetup.Models;
    using Client.Classmate;
    using Client.DataProviders.Portable.Interfaces;
    using Client.Wpf.Helpers;
    using Client.Wpf.Logging;
    using Client.Wpf.Navigator;
    using Client.Wpf.Properties;
    using Client.Wpf.Services;
    using Client.Wpf.Services.WebBrowserManagerService;
    using Client.Wpf.View;
    using Client.Wpf.ViewModel;
    using Client.Windows.Common.Services;
    using ExtraControlFeatures.Interfaces;
    using ExtraControlFeatures.Windows;
    using MvvmCross.Core.Platform;
    using MvvmCross.Core.ViewModels;
    using MvvmCross.Platform;
    using MvvmCross.Wpf.Views.Presenters;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Portable.Core.Models;
    using Portable.Logger;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : IApplicationCloseManager
    {
        /// <summary>
        /// Backing fields for the lazily computed static properties below. Each stays null until
        /// its property is first read.
        /// </summary>
        private static string _localAppDataPath;
        private static string _applicationDirectoryPath;
        private static string _productName;
        private static string _companyName;

        /// <summary>
        /// Set while the proxy credentials prompt is open, so repeated ProxyNeedAuthorization
        /// events return early instead of opening a second prompt.
        /// </summary>
        private bool _isInProxyAuthentificationResolving;

        /// <summary>
        /// Set only after DoSetup returns without throwing. If setup throws, it stays false and the
        /// next activation tries setup again.
        /// </summary>
        private bool _setupComplete;
        /// <summary>
        /// Written by SetupUi and read by ApplicationCloseAsync, both under
        /// _mainWindowViewModelLocker. It stays null until the UI has been set up.
        /// </summary>
        private TabViewModel _mainWindowViewModel;
        private readonly object _mainWindowViewModelLocker;

        private static string _defaultLocaleName;

        /// <summary>
        /// SetupServices completes this once the bookmark start, the note start and the first proxy
        /// update have all finished. SetupUi awaits its Task together with session restore.
        /// </summary>
        private TaskCompletionSource<bool> _waitForInitComlited;

        /// <summary>
        /// App website working directory without last backslash
        /// </summary>
        public static string ApplicationDirectoryPath
        {
            get
            {
                // EnsureInitialized runs the factory on the first read and publishes one value
                // even if racing threads both run it. If the factory throws, the field stays null
                // and the next read tries again.
                return LazyInitializer.EnsureInitialized(
                    ref _applicationDirectoryPath,
                    GetApplicationDirectoryPath);
            }
        }

        /// <summary>
        /// Local application data path, for example- '%user/AppData/Application'
        /// </summary>
        public static string LocalAppDataPath
        {
            // Built as the per-user ApplicationData folder, then CompanyName, then ProductName, so
            // reading it also initializes those two properties.
            get { return LazyInitializer.EnsureInitialized(ref _localAppDataPath, GetLocalAppDataPath); }
        }

        /// <summary>
        /// Application product name.
        /// </summary>
        public static string ProductName
        {
            // Read from the assembly's product attribute; it is never null or empty once it
            // returns.
            get { return LazyInitializer.EnsureInitialized(ref _productName, GetApplicationProductName); }
        }

        /// <summary>
        /// Application company name.
        /// </summary>
        public static string CompanyName
        {
            // Read from the assembly's company attribute; it is never null or empty once it
            // returns.
            get { return LazyInitializer.EnsureInitialized(ref _companyName, GetApplicationCompanyName); }
        }

        private static string GetApplicationDirectoryPath()
        {
            // Uses the directory of the executing assembly's file. If no directory can be derived,
            // it throws rather than returning an empty base path.
            var currentDirectoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (string.IsNullOrEmpty(currentDirectoryPath))
            {
                throw new InvalidOperationException("Unknown executing path");
            }

            return currentDirectoryPath;
        }

        private static string GetLocalAppDataPath()
        {
            // Repeats the location check used by the other factories. Missing product or company
            // attributes surface here as InvalidOperationException through the nested property
            // reads.
            if (string.IsNullOrEmpty(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)))
            {
                throw new InvalidOperationException("Unknown executing path");
            }

            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                CompanyName), ProductName);
        }

        private static string GetApplicationProductName()
        {
            var currentAssembly = Assembly.GetExecutingAssembly();
            if (string.IsNullOrEmpty(Path.GetDirectoryName(currentAssembly.Location)))
            {
                throw new InvalidOperationException("Unknown executing path");
            }

            // A missing attribute and an empty Product value are treated the same and both throw.
            var productAttribute = currentAssembly.GetCustomAttribute<AssemblyProductAttribute>();
            var productName = productAttribute == null ? null : productAttribute.Product;
            if (string.IsNullOrEmpty(productName))
            {
                throw new InvalidOperationException("Unknown product attribute");
            }

            return productName;
        }

        private static string GetApplicationCompanyName()
        {
            var currentAssembly = Assembly.GetExecutingAssembly();
            if (string.IsNullOrEmpty(Path.GetDirectoryName(currentAssembly.Location)))
            {
                throw new InvalidOperationException("Unknown executing path");
            }

            // A missing attribute and an empty Company value are treated the same and both throw.
            var companyAttribute = currentAssembly.GetCustomAttribute<AssemblyCompanyAttribute>();
            var companyName = companyAttribute == null ? null : companyAttribute.Company;
            if (string.IsNullOrEmpty(companyName))
            {
                throw new InvalidOperationException("Unknown company attribute");
            }

            return companyName;
        }

        public App()
        {
            // Created in the constructor so SetupServices, which completes it, and SetupUi, which
            // waits on it, use the same instance.
            this._waitForInitComlited = new TaskCompletionSource<bool>();
            this._mainWindowViewModelLocker = new object();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            try
            {
                // DoSetup needs a window for the presenter and the DataContext. An activation
                // before MainWindow is assigned is skipped, and a later one runs the setup.
                if (!this._setupComplete && this.MainWindow != null)
                {
                    this.DoSetup(this.MainWindow);
                    this._setupComplete = true;
                }
            }
            catch (Exception ex)
            {
                // Logs and rethrows; _setupComplete is left false.
                Log.Error("app activation fail {0}", ex.Message);
                Trace.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Setup Mvx common services
        /// </summary>
        private void SetupCommon()
        {
            // These singletons are created on first resolve, not here. IUserMessageService
            // resolves to the same instance as IUserInteractionService.
            Mvx.LazyConstructAndRegisterSingleton<ISettingsService, SettingsService>();
            Mvx.LazyConstructAndRegisterSingleton<IAuthManagerService, AuthManagerService>();
            Mvx.LazyConstructAndRegisterSingleton<IUserInteractionService>(() => new UserInteractionService());
            Mvx.LazyConstructAndRegisterSingleton<IUserMessageService>(Mvx.Resolve<IUserInteractionService>);

            // These become the defaults for JsonConvert calls made without explicit settings.
            // System.Version values are written as strings, and date values are converted to local
            // time.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                Converters = new[] {new VersionConverter()},

                // save zone info of date
                DateTimeZoneHandling = DateTimeZoneHandling.Local,
            };

            // This is the first read of ProductName, CompanyName and LocalAppDataPath during
            // setup, so missing assembly attributes throw here.
            ApplicationSetupManager.SetClientApplicationPath(new ApplicationProductInfo(ProductName, CompanyName), LocalAppDataPath);
        }

        /// <summary>
        /// Setup application services in Mvx.
        /// </summary>
        private void SetupServices()
        {
            // Unlike the lazy registrations in SetupCommon, this constructs the browser manager
            // immediately.
            Mvx.ConstructAndRegisterSingleton<IWebBrowserManagerService, WebBrowserManagerService>();

            // The first element of GetCommandLineArgs is the program path, so Skip(1) passes only
            // the user arguments.
            var commandLineArgs = Environment.GetCommandLineArgs();
            Mvx.GetSingleton<IEnvironmentService>().ParseCommandLine(commandLineArgs.Skip(1));

            // The key service is started before it is asked to update keys.
            var keyService = Mvx.GetSingleton<IKeysService>();
            keyService.Start();
            keyService.UpdateKeys();

            var proxyService = Mvx.GetSingleton<IConnectionTestService>();
            // The saved credentials are the same ones the proxy authorization handler writes back
            // to Settings.Default.
            proxyService.SetCredentials(Settings.Default.ProxyLogin, Settings.Default.ProxyPassword);
            proxyService.ProxyChanged += this.ProxyServiceOnProxyChanged;
            proxyService.ProxyNeedAuthorization += this.ProxyServiceOnProxyNeedAuthorization;

            var proxyAware = Mvx.GetSingleton<IContentClientService>();

            // The ping reply is only logged.
            proxyAware.EventMonitor.ServicePong += (sender, args) => Log.Info("Service Pong");

            // The bookmark start, note start and proxy update run concurrently; none is awaited
            // here.
            var bookmarkServiceStart = Mvx.Resolve<IBookmarkService>().TryStartAsync();
            var noteServiceStart = Mvx.Resolve<INoteService>().TryStartAsync();
            var ws = this.UpdateServiceProxyAsync(proxyAware.ServiceProxyProvider, proxyService);

            // The connection test starts only after the first proxy update finishes without fault
            // or cancellation. UpdateServiceProxyAsync logs its own errors, so ws normally
            // completes and Start follows.
            ws.ContinueWith(s => proxyService.Start(), TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);

            // This continuation has no filtering options, so the init gate opens whether or not
            // the three tasks succeeded.
            Task.WhenAll(bookmarkServiceStart, noteServiceStart, ws).ContinueWith(t1 => this._waitForInitComlited.SetResult(true), TaskContinuationOptions.AttachedToParent);
        }

        /// <summary>
        /// Setup common ui settings and services, depended from mvvm, UserNotificationsMessageService for example
        /// </summary>
        /// <param name="mainWindow">Main window needed for UserNotificationsMessageService</param>
        private void SetupUi(ContentControl mainWindow)
        {
            // Everything the main view model needs is resolved here, after SetupServices has
            // registered and started its services.
            var userInteractionService = Mvx.Resolve<IUserInteractionService>();
            var toc = Mvx.Resolve<IDataProviderService>();
            var authService = Mvx.Resolve<IAuthManagerService>();
            var keyService = Mvx.Resolve<IKeysService>();

            var contentClientService = Mvx.Resolve<IContentClientService>();
            var proxyService = Mvx.Resolve<IConnectionTestService>();
            var environmentService = Mvx.Resolve<IEnvironmentService>();
            var updateService = Mvx.Resolve<IUpdateService>();
            var settingsService = Mvx.Resolve<ISettingsService>();
            var web = Mvx.Resolve<IWebBrowserManagerService>();
            var appService = Mvx.Resolve<IApplicationService>();
            var bookmarkService = Mvx.Resolve<IBookmarkService>();
            var noteService = Mvx.Resolve<INoteService>();

            // Closing the main window ends the application.
            Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

            // Login and logout both reset the data provider state.
            authService.LoggedIn += this.Instance_LoggedIn;
            authService.LoggedOut += this.Instance_LoggedOut;

            // just subscribe here
            settingsService.SettingsChanged += this.SettingsService_SettingsChanged;

            // Change culture before view construction
            appService.ChangeCulture(string.IsNullOrEmpty(settingsService.ApplicationCurrentLocale)
                ? Thread.CurrentThread.CurrentCulture
                : new System.Globalization.CultureInfo(settingsService.ApplicationCurrentLocale),
                string.IsNullOrEmpty(settingsService.ApplicationCurrentLocale)
                ? Thread.CurrentThread.CurrentUICulture
                : new System.Globalization.CultureInfo(settingsService.ApplicationCurrentLocale));

            // Applies the stored settings once at start-up. Later edits go through
            // SettingsService_SettingsChanged, which applies the same mappings.
            SecondWindowViewModel.Instance.ShowAlways = settingsService.AlwaysShowSecondWindow;
            updateService.AutocheckEnabled = settingsService.AutoCheckForUpdates;

            // check if need install downloaded version of app and DoneNotificationNeed
            updateService.CheckDownloadedInstallator();

            // Set SlateMode Autodetect setting
            UpdateSlateModeSettings(settingsService.AutoDetectSlateMode, settingsService.IsInSlateMode);

            // set caching server
            UpdateCachingServerSettingsAsync(contentClientService, settingsService.CachingServerEnabled, settingsService.CachingServerAddress, settingsService.CachingServerPort);

            // Subscribes before Start so changes reported after monitoring begins reach
            // OnSlateModeChanged.
            SlateModeMonitor.Instance.SlateModeChanged += this.OnSlateModeChanged;
            SlateModeMonitor.Instance.Start();

            // Each helper is registered as a factory; the Mvx lookups inside run only when the
            // factory is invoked.
            AppDataStatic.SetInstance(() => new AppDataClass());
            AuthViewHelperStatic.SetInstance(() => new AuthViewHelper(Mvx.Resolve<IAuthManagerService>()));
            SettingsViewHelperStatic.SetInstance(() => new SettingsViewHelper(Mvx.Resolve<ISettingsService>()));

            // The main tab view model receives every service resolved above.
            var viewModel = new TabViewModel(userInteractionService, settingsService, updateService,
                environmentService,
                proxyService, contentClientService, toc, keyService, authService, web, appService, bookmarkService,
                noteService);

            // Stored under the lock that ApplicationCloseAsync also takes.
            lock (this._mainWindowViewModelLocker)
            {
                this._mainWindowViewModel = viewModel;
            }

            // Registers this App as the close manager, so close requests reach
            // ApplicationCloseAsync and then the view model.
            appService.SetCurrentApplicationCloseManager(this);

            // Binds the main window to the view model before the app start runs in DoSetup.
            mainWindow.DataContext = viewModel;

            // After each successful authorization, the current proxy settings are pushed to the
            // service configuration again; unauthorized state changes are ignored.
            contentClientService.AuthorizationProvider.OnStateChanged += async (s, e) =>
                {
                    if (e.Authorized)
                    {
                        await this.UpdateServiceProxyAsync(
                            contentClientService.ServiceProxyProvider,
                            proxyService);
                    }
                };

            // Session restore is skipped when already authorized, so WhenAll below waits only on
            // the init gate.
            var restore = authService.IsAuthorized 
                ? Task.FromResult(true)
                : authService.RestoreSessionAsync();
            // ExecuteSynchronously runs this on whichever thread finished last, so Initialize is
            // queued to the UI dispatcher. No options filter faults, so it runs even if restore
            // failed.
            Task.WhenAll(this._waitForInitComlited.Task, restore).ContinueWith(
                t =>
                {
                    Current.Dispatcher.BeginInvoke((Action)(() => viewModel.Initialize()));

                    // Declared as null first so the handler can be captured by userPromtAndUpdate,
                    // which unsubscribes it.
                    EventHandler<CheckForUpdateComplitedEventArgs> updateServiceOnCheckComplited = null;
                    Action<IReleaseVersionInfo> userPromtAndUpdate = r =>
                    {
                        // Unsubscribing on the first found version means the user is prompted at
                        // most once for this subscription.
                        updateService.CheckComplited -= updateServiceOnCheckComplited;
                        this.Dispatcher.BeginInvoke((Action)(async () =>
                        {
                            // Only a true answer from the notification navigates the main view
                            // model to the update page in the current target.
                            var result = await userInteractionService.NotifyNewVersionAvailable(r.Version.ToString());
                            if (result)
                            {
                                await viewModel.GoTo(new Uri("lordarel://update"), NavigationTarget.Self);
                            }
                        }));
                    };

                    // Results that find no version are ignored and leave the handler subscribed
                    // for later checks.
                    updateServiceOnCheckComplited = (sender, args) =>
                    {
                        if (args.Found)
                        {
                            userPromtAndUpdate(args.NewVersion);
                        }
                    };

                    // Subscribes before forcing the check so the result of that check is observed.
                    updateService.CheckComplited += updateServiceOnCheckComplited;

                    // force check for updates if autocheck is disabled
                    updateService.ForceCheckForUpdates();
                }, TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.ExecuteSynchronously);
        }

        private void SettingsService_SettingsChanged(object sender, SettingsChangedEventArgs e)
        {
            // The sender is cast to ISettingsService to read the settings that did not change.
            var updateService = Mvx.Resolve<IUpdateService>();
            var settingsService = (ISettingsService)sender;
            var contentClientService = Mvx.Resolve<IContentClientService>();
            var proxyService = Mvx.Resolve<IConnectionTestService>();

            Log.Info("settings {0} changed", e.PropertyName);
            // Property names not listed below are only logged.
            switch (e.PropertyName)
            {
                case nameof(ISettingsService.AlwaysShowSecondWindow):
                    SecondWindowViewModel.Instance.ShowAlways = (bool)e.NewValue;
                    break;

                case nameof(ISettingsService.AutoCheckForUpdates):
                    updateService.AutocheckEnabled = (bool) e.NewValue;
                    break;
                
                case nameof(ISettingsService.AutoDetectSlateMode):
                case nameof(ISettingsService.IsInSlateMode):
                    // The event carries only the changed value, so the other member of the pair is
                    // read from the service. Example: if IsInSlateMode changes to true, auto comes
                    // from settingsService.AutoDetectSlateMode and inSlate is true.
                    var auto = e.PropertyName == nameof(ISettingsService.AutoDetectSlateMode) ? (bool)e.NewValue : settingsService.AutoDetectSlateMode;
                    var inSlate = e.PropertyName == nameof(ISettingsService.IsInSlateMode)
                        ? (bool)e.NewValue
                        : settingsService.IsInSlateMode;
                    UpdateSlateModeSettings(auto, inSlate);
                    break;

                case nameof(ISettingsService.ConnectionCheckEnabled):
                    // Turning the check off hides the current notification; turning it on restarts
                    // the connection test.
                    var userInteractionService = Mvx.GetSingleton<IUserInteractionService>();
                    if (!(bool) e.NewValue)
                    {
                        userInteractionService.HideSimpleUserNotification();
                    }
                    else
                    {
                        proxyService.Restart();
                    }
                    break;
                case nameof(ISettingsService.CachingServerEnabled):
                case nameof(ISettingsService.CachingServerAddress):
                case nameof(ISettingsService.CachingServerPort):
                    // Same pattern for the three caching values. Example: if CachingServerPort
                    // changes to 8080, enabled and address come from the service and port is 8080.
                    var cachingEnabled = e.PropertyName == nameof(ISettingsService.CachingServerEnabled)
                        ? (bool) e.NewValue
                        : settingsService.CachingServerEnabled;
                    var cachingAddress = e.PropertyName == nameof(ISettingsService.CachingServerAddress)
                        ? (string) e.NewValue
                        : settingsService.CachingServerAddress;
                    var cachingPort = e.PropertyName == nameof(ISettingsService.CachingServerPort)
                        ? (int) e.NewValue
                        : settingsService.CachingServerPort;
                    UpdateCachingServerSettingsAsync(contentClientService, cachingEnabled, cachingAddress, cachingPort);
                    break;
            }
            Log.Info("settings {0} was affected", e.PropertyName);
        }

        /// <summary>
        /// Both the view state helper and the monitor receive the auto flag. The explicit slate
        /// state is pushed only when auto-detection is off, because otherwise the monitor decides
        /// it.
        /// </summary>
        private static void UpdateSlateModeSettings(bool autoDetectSlateMode, bool isInSlateMode)
        {
            // Set easy gestures mode 1 only for slate
            ViewStateHelper.Instance.SetAutoDetectSlateMode(autoDetectSlateMode);
            SlateModeMonitor.Instance.AutoDetectSlateMode = autoDetectSlateMode;
            if (!SlateModeMonitor.Instance.AutoDetectSlateMode)
            {
                // Force SlateMode, CheckChanged and CheckedChanged doesn't work if both is false
                SlateModeMonitor.Instance.IsInSlateMode = isInSlateMode;
            }
        }

        /// <summary>
        /// When enabled, a new config is sent with the port as a string. When disabled, the stored
        /// config is read back and only Enable is cleared, so the provider keeps its address and
        /// port.
        /// </summary>
        private static async Task UpdateCachingServerSettingsAsync(IContentClientService contentClientService, bool cachingServerEnabled, string cachingServerAddress, int cachingServerPort)
        {
            if (cachingServerEnabled)
            {
                await
                    contentClientService.ServiceProxyProvider.SetCacheServer(
                        new CacheServerConfig
                        {
                            Address = cachingServerAddress,
                            Port = cachingServerPort.ToString(),
                            Enable = cachingServerEnabled,
                        });
            }
            else
            {
                var cacheServerConfig = await contentClientService.ServiceProxyProvider.GetCacheServer();
                cacheServerConfig.Enable = false;
                await contentClientService.ServiceProxyProvider.SetCacheServer(cacheServerConfig);
            }
        }

        private void DoSetup(ContentControl mainWindow)
        {
            // The presenter shows MvvmCross views inside the main window.
            var presenter = new MvxSimpleWpfViewPresenter(mainWindow);

            // The Mvx registrations and resolutions below depend on the container this
            // initialization creates. The order matters: common registrations first, then service
            // start-up, then UI binding, then app start.
            var setup = new Setup<CustomAppStart>(this.Dispatcher, presenter);
            setup.Initialize();

            this.SetupCommon();
            this.SetupServices();
            this.SetupUi(mainWindow);

            // cold start
            var appStart = Mvx.Resolve<IMvxAppStart>();
            // The app start is resolved and started last, after the main window's DataContext is
            // set.
            appStart.Start();
        }

        /// <summary>
        /// These async void handlers reset the data provider state; nothing awaits them.
        /// </summary>
        private async void Instance_LoggedIn(object sender, EventArgs e)
        {
            await Mvx.GetSingleton<IDataProviderService>().ObbetroDataProvider.ResetState();
        }

        private async void Instance_LoggedOut(object sender, EventArgs e)
        {
            await Mvx.GetSingleton<IDataProviderService>().ObbetroDataProvider.ResetState();
        }

        /// <summary>
        /// Runs from the Startup event, before any main-window activation and therefore before
        /// DoSetup.
        /// </summary>
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            try
            {
                // The log listener is initialized before the first Log call.
                ClientLogListener.Instance.Init();
                Log.Info("Application start");
                // FirstChanceException fires for every thrown exception, including ones that are
                // later caught.
                AppDomain.CurrentDomain.FirstChanceException += this.CurrentDomainOnFirstChanceException;
                AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UNhandledException;
                Current.DispatcherUnhandledException += this.Current_DispatcherUnhandledException;

                // QUICK fix thread pool size
                int wtCount, cpThreadCount;
                // Maximum thread counts are read so the new minimums never exceed them. Example:
                // maxima of 1023 and 1000 give minimums of 32 and 32; maxima of 16 and 1000 give
                // 16 and 32.
                ThreadPool.GetMaxThreads(out wtCount, out cpThreadCount);

                // make cp threads more
                ThreadPool.SetMinThreads(Math.Min(32, wtCount), Math.Min(32, cpThreadCount));

                // START UPGRADE SETTINGS BLOCK
                if (Settings.Default.UpgradeRequired)
                {
                    // Upgrade copies values from the previous version's settings. Clearing the
                    // flag and saving makes the copy happen once per version change.
                    Settings.Default.Upgrade();
                    Settings.Default.UpgradeRequired = false;
                    Settings.Default.Save();
                }

                // END UPGRADE SETTINGS BLOCK
                ServicePointManager.DefaultConnectionLimit = 200;
            }
            catch (Exception ex)
            {
                // Logs and rethrows, so start-up still fails.
                Log.Info("error at startup {0}", ex.Message);
                Trace.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Writes every thrown exception to the trace output.
        /// </summary>
        private void CurrentDomainOnFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            Trace.WriteLine(e.Exception);
        }

        /// <summary>
        /// Only logs and traces; it does not stop the process from terminating.
        /// </summary>
        private void CurrentDomain_UNhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Error("error {0}", e.ExceptionObject.ToString());
            Trace.WriteLine(e.ExceptionObject);
        }

        /// <summary>
        /// e.Handled is left unchanged, so WPF's default handling of the exception still applies.
        /// </summary>
        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Trace.WriteLine(e.Exception);
        }

        /// <summary>
        /// Returns early while a prompt from an earlier event is still open.
        /// </summary>
        private async void ProxyServiceOnProxyNeedAuthorization(object sender, EventArgs eventArgs)
        {
            if (this._isInProxyAuthentificationResolving)
            {
                return;
            }

            var connectionTestService = Mvx.GetSingleton<IConnectionTestService>();
            this._isInProxyAuthentificationResolving = true;
            try
            {
                // The dialog is pre-filled with the current credentials, and the accepted values
                // are read back from this same object.
                var proxyParams = new ProxyAuthorizationParameters
                {
                    Login = connectionTestService.ProxyLogin,
                    Password = connectionTestService.ProxyPassword
                };

                var userResult = await Mvx.GetSingleton<IUserInteractionService>().RequestProxyAuthorization(proxyParams);
                if (userResult)
                {
                    // The accepted credentials are saved to user settings first, then given to the
                    // connection tester, then applied to the service proxy.
                    Settings.Default.ProxyLogin = proxyParams.Login;
                    Settings.Default.ProxyPassword = proxyParams.Password;
                    Settings.Default.Save();
                    connectionTestService.SetCredentials(proxyParams.Login, proxyParams.Password);

                    var proxyAware = Mvx.GetSingleton<IContentClientService>();

                    await this.UpdateServiceProxyAsync(proxyAware.ServiceProxyProvider, connectionTestService);
                }
            }
            finally
            {
                // Runs in finally so a failing dialog still allows future prompts.
                this._isInProxyAuthentificationResolving = false;
            }
        }

        /// <summary>
        /// Applies the change only while authorized; otherwise the authorization state handler in
        /// SetupUi applies it after login.
        /// </summary>
        private async void ProxyServiceOnProxyChanged(object sender, EventArgs eventArgs)
        {
            Log.Error("proxy changed");

            var connectionTestService = Mvx.GetSingleton<IConnectionTestService>();
            var proxyAware = Mvx.GetSingleton<IContentClientService>();

            if (proxyAware.AuthorizationProvider.IsAuthorized)
            {
                await this.UpdateServiceProxyAsync(proxyAware.ServiceProxyProvider, connectionTestService);
            }
        }

        private async Task UpdateServiceProxyAsync(IServiceConfigurationProvider serviceConfigurationProvider, IConnectionTestService connectionTestService)
        {
            try
            {
                Log.Error("update proxy");
                // The current provider config is fetched so the provider is updated only when it
                // differs.
                var paProxy = await serviceConfigurationProvider.GetProxy();
                var proxyUri = connectionTestService.ProxyUri;

                var host = proxyUri.Host;
                var port = proxyUri.Port;
                // Empty login and password values become null.
                var login = string.IsNullOrEmpty(connectionTestService.ProxyLogin) ? null : connectionTestService.ProxyLogin;
                var password = string.IsNullOrEmpty(connectionTestService.ProxyPassword) ? null : connectionTestService.ProxyPassword;

                // When no proxy is active, the provider is reset to None unless it already is. An
                // address-less WebProxy makes WebRequest connect directly.
                if (!connectionTestService.IsProxyActive)
                {
                    if (paProxy.Type != ProxyType.None)
                    {
                        await
                            serviceConfigurationProvider.SetProxy(
                                ProxyType.None, string.Empty, 0, string.Empty, string.Empty);
                    }

                    WebRequest.DefaultWebProxy = new WebProxy();
                    return;
                }

                // This is the desired provider config, compared with the fetched one below.
                var configProxySettings = new ProxySettings
                                              {
                                                  Type = ProxyType.Custom,
                                                  Host = host,
                                                  Port = port,
                                                  Login = login,
                                                  Password = password
                                              };

                var wpUri = new UriBuilder("http", host, port);

                // Credentials are attached only when a login is present.
                WebRequest.DefaultWebProxy = new WebProxy(wpUri.Uri)
                {
                    Credentials = string.IsNullOrEmpty(login) ? null : new NetworkCredential(login, password)
                };

                // SetProxy is skipped when ProxySettings.Equals reports the fetched config as the
                // same.
                if (!configProxySettings.Equals(paProxy))
                {
                    await
                        serviceConfigurationProvider.SetProxy(
                            ProxyType.Custom, host, port, login, password);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers receive a completed task.
                Log.Error("update proxy fail {0}", ex.Message);
            }
        }

        private void OnSlateModeChanged(object sender, SlateModeChangedEventArgs slateModeChangedEventArgs)
        {
            // Acts only while auto-detection is on.
            if (SlateModeMonitor.Instance.AutoDetectSlateMode)
            {
                this.UpdateAutoSlateModeDetect(slateModeChangedEventArgs.IsInSlateMode);
            }
        }

        private void UpdateAutoSlateModeDetect(bool isInSlateModeNow)
        {
            var settingsService = Mvx.Resolve<ISettingsService>();

            // User changes take priority. Otherwise auto-detection stays on when the
            // ClassmateSupport platform check passes or the device has left slate mode. Example: a
            // device that fails the check and enters slate mode gets false.
            if (!settingsService.AutoDetectSlateModeChangedByUser)
            {
                settingsService.AutoDetectSlateMode = ClassmateSupport.Instance.IsIntelLeargingSeriesPlatform || !isInSlateModeNow;
            }
        }

        private async void App_OnExit(object sender, ExitEventArgs e)
        {
        }

        /// <summary>
        /// The reference is copied under the lock and used outside it, so the lock is not held
        /// while the close task runs. Before SetupUi has run, it reports true immediately.
        /// </summary>
        public Task<bool> ApplicationCloseAsync(bool force, CancellationToken cancellationToken)
        {
            TabViewModel mainWindowViewModelCopy;
            lock (this._mainWindowViewModelLocker)
            {
                mainWindowViewModelCopy = this._mainWindowViewModel;
            }

            if (mainWindowViewModelCopy != null)
            {
                return mainWindowViewModelCopy.CloseWindow(force, cancellationToken);
            }

            return Task.FromResult(true);
        }
    }
}
