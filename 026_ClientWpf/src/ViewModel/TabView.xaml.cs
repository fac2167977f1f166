/*
 * Manages one window's tab strip. It keeps an observable list of page view models whose last entry
 * is a fixed new-page tab acting as a "+" button, and it serves as the navigator that opens links
 * in a new tab or in a popup window. SelectedIndex is the hub of tab switching: it stops the media
 * overlay of the page being left, turns a click on the last entry into a freshly inserted tab, and
 * stops content usage tracking. Closing a page comes back through PageOnClosed, which removes the
 * page and reselects a neighbour through the same setter. A dispatcher timer and the connection
 * test service both drive one connection check, and audio player events drive the player's bound
 * flags and caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Client.Wpf.Services;
using Client.Windows.Common.Services;
using Client.Windows.Common;
using Client.Windows.Common.UriHelpers;
using WPF.AudioPlayer;

namespace Client.Wpf.ViewModel
{
    /**
     * Класс для управления вкладкой.
     */
    public class TabViewModel : BaseViewModel, Client.Wpf.Navigator.INavigator
    {
        /**
         * Флаг который определяет удачно или нет последнее подключение.
         * */
        private bool _lastServerConnectionEstablished;

        /**
         * Сервис для тестирования подключений.
         * */
        private readonly IConnectionTestService _connectionTestService;

        /**
         * Таймер проверки подключения к серверу.
         * */
        private readonly System.Windows.Threading.DispatcherTimer _checkServerConnectionTimer;

        /**
         * Сервис клиентских настроек.
         */
        private readonly ISettingsService _settingsService;

        /**
         * Сервис обновления приложения.
         */
        private readonly IUpdateService _updateService;

        /**
         * Сервис клиента контента.
         */
        private readonly IContentClientService _contentClientService;

        /**
         * Сервис поставщика данных.
         */
        private readonly IDataProviderService _dataProviderService;

        /**
         * Сервис для управлением ключами.
         */
        private readonly IKeysService _keysService;

        /**
         * Сервис для управления авторизацией.
         * */
        private readonly IAuthManagerService _authManagerService;

        /// <summary>
        /// Handed to the resource factory and to every page built by CreatePage; the tab view model
        /// itself makes no calls on it.
        /// </summary>
        private readonly IWebBrowserManagerService _webBrowserManagerService;

        /**
         * Сервис приложения.
         * */
        private readonly IApplicationService _applicationService;

        /**
         * Сервис окружения.
         * */
        private readonly IEnvironmentService _environmentService;

        /**
         * Фабрика ресурсов
         */
        private readonly ResourceFactory _resourceFactory;

        /**
     *
     *Команда обработки нажатия на кнопку закрытия окна
     */
        private readonly ICommand _closingCommand;

        /**
         * Команда закрытия рабочего пространства.
         * */
        private readonly ICommand _closeCommand;

        /**
         * Флаг устанавливаемый после подтверждения закрытия рабочего пространства.
         * Необходимо избегать рекурсивного запроса о закрытии рабочего прстранства, при
         * фактической операции закрытия.
         * */
        private bool _closingConfirmed = false;

        /**
         * Флаг показывает идет ли создание первичных вкладок.
         * */
        private bool _isInitializing;

        /**
         * Хранит строку с заголовком для аудио проигрывателя.
         */
        private string _audioPlayerCaption;

        /**
         * Команда остановки аудио проигрывателя
         */
        private ICommand _stopPlayerCommand;

        /**
         * Команда продолжения проигрывания аудио проигрывателя
         */
        private ICommand _playPlayerCommand;

        /**
         * Команда паузы при проигрывании аудио проигрывателя.
         */
        private ICommand _pausePlayerCommand;

        /**
         * Видимость аудио проигрывателя.
         */
        private bool _isAudioPlayerVisible = false;

        /**
         * Видимость кнопки воспроизведения аудио проигрывателя.
         */
        private bool _isAudioPlayerCanPlay = false;

        /**
         * Видимость значка загрузки при старте воспроизведения аудио проигрывателе.
         */
        private bool _isAudioPlayerLoading;

        /**
         * Видимость кнопки паузы аудио проигрывателя
         */
        private bool _isAudioPlayerCanPause;

        /**
     * Страницы текущей вкладки.
     * */
        private System.Collections.ObjectModel.ObservableCollection<PageViewModel> _pages;

        /**
     * Индекс активной страницы.
     * */
        private int _selectedIndex;

        /// <summary>
        /// The title of current view model.
        /// </summary>
        private string _title;

        /// <summary>
        /// Exposed through UserInteractionService, which the connection check uses to show and hide
        /// its notification and which CreatePage passes to each page.
        /// </summary>
        private readonly IUserInteractionService _userInteractionService;

        #region ctor

        /// <summary>
        /// bookmarkService and noteService are passed only to the resource factory. The connection
        /// timer starts here, so the first check runs about five seconds after construction, even
        /// before Initialize fills the tab list.
        /// </summary>
        public TabViewModel(IUserInteractionService userUserInteractionService, ISettingsService settingsService,
            IUpdateService updateService, IEnvironmentService environmentService, IConnectionTestService connectionTestService, IContentClientService contentClientService,
                IDataProviderService dataProviderService, IKeysService keysService,IAuthManagerService authManagerService, IWebBrowserManagerService webBrowserManagerService, IApplicationService applicationService, IBookmarkService bookmarkService, INoteService noteService)
        {
            _userInteractionService = userUserInteractionService;

            _settingsService = settingsService;
            _updateService = updateService;
            _environmentService = environmentService;
            _connectionTestService = connectionTestService;
            _contentClientService = contentClientService;
            _dataProviderService = dataProviderService;
            _keysService = keysService;
            _authManagerService = authManagerService;
            _webBrowserManagerService = webBrowserManagerService;
            _applicationService = applicationService;


            _pages = new System.Collections.ObjectModel.ObservableCollection<PageViewModel>();
            _isInitializing = true;

            // The closing command expects the window's CancelEventArgs as its parameter; the cast
            // turns anything else into null.
            _closingCommand = new Microsoft.Expression.Interactivity.Core.ActionCommand(e => ClosingAction(e as System.ComponentModel.CancelEventArgs));
            _closeCommand = new Microsoft.Expression.Interactivity.Core.ActionCommand(e => CloseAction());
            _resourceFactory = new ResourceFactory(userUserInteractionService, settingsService, updateService, dataProviderService,
                  contentClientService, authManagerService, applicationService, bookmarkService, noteService, webBrowserManagerService);
            //Добавление обработчиков событий
            _connectionTestService.ConnectionStatusChanged += ConnectionTestService_ConnectionStatusChanged;
            //Таймер проверки подключения к серверу при инициализации приложения
            _checkServerConnectionTimer = new DispatcherTimer(TimeSpan.FromSeconds(5), DispatcherPriority.Background, CheckServierConnection_TimerCallback, System.Windows.Application.Current.Dispatcher);
            // The callback stops this timer while it runs and restarts it only when connection
            // checks are enabled in settings.
            _checkServerConnectionTimer.Start();

            // Navigator is set through the type name, so it is a single static slot, and inline
            // hyperlinks navigate through the most recently constructed tab view model.
            Client.Wpf.Helpers.HyperlinkInlineService.Navigator = this;
            _title = AppIdentity.Strings.MainWindowCaption;

            // Creates the player commands and subscribes this instance to the events of the shared
            // WindowsAudioPlayer.Instance.
            this.InitAudioPlayer();
        }

        #endregion ctor

        #region Public

        /// <summary>
        /// Can be called from any thread and yields true once the main window's Close has been
        /// called. On the UI thread the close runs directly; elsewhere it is posted to the
        /// dispatcher.
        /// </summary>
        public System.Threading.Tasks.Task<bool> CloseWindow(bool force, System.Threading.CancellationToken cancellationToken)
        {
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
                return CheckAndCloseAsync(cancellationToken);

            var operation = System.Windows.Application.Current.Dispatcher.BeginInvoke(new Func<Task<bool>>(() => CheckAndCloseAsync(cancellationToken)));
            // The DispatcherOperation's Result is the Task<bool> returned by the delegate, so the
            // continuation yields a Task<Task<bool>>, and Unwrap flattens it into one task
            // carrying the close result.
            return operation.Task.ContinueWith((t, o) => ((DispatcherOperation)o).Result as System.Threading.Tasks.Task<bool>, operation).Unwrap<bool>();
        }

        /// <summary>
        /// Called once after construction. With two startup URLs, Pages ends as [url1, url2,
        /// newpage]. With no startup URLs and a signed-out user, it ends as [sign-in page,
        /// newpage].
        /// </summary>
        public void Initialize()
        {
            foreach (Uri uri in _environmentService.StartupUrls)
            {
                _pages.Add(CreatePage(uri.ToString()));
            }

            // The collection page is created non-closeable, while startup pages and the sign-in
            // page keep CreatePage's default closeable flag.
            if (_environmentService.StartupUrls.Count == 0)
            {
                if (_contentClientService.AuthorizationProvider.IsAuthorized == true)
                {
                    _pages.Add(CreatePage("lordarel://collection", false));
                }
                else
                {
                    _pages.Add(CreatePage(_contentClientService.OAuth2.GetAuthUri(), true));
                }
            }

            // This entry must stay last, because the SelectedIndex setter treats a selection of
            // the final index as a request for a new tab and inserts the new tab before it.
            PageViewModel lastTab = CreatePage("lordarel://newpage", false);
            _pages.Add(lastTab);

            // _selectedIndex still holds its default 0 here, so the setter takes the equal-value
            // branch and only raises PropertyChanged, with no overlay stop and no tracking stop.
            SelectedIndex = 0;

            IsInitializing = false;
        }

        /// <summary>
        /// Инициирует аудио проигрыватель
        /// </summary>
        private void InitAudioPlayer()
        {
            /** Инициализация команд **/
            _stopPlayerCommand = new RelayCommand(StopPlayerCommand);
            _playPlayerCommand = new RelayCommand(PlayPlayerCommand);
            _pausePlayerCommand = new RelayCommand(PausePlayerCommand);

            /** Инициируем события от аудио проигрывателя. **/
            WindowsAudioPlayer.Instance.OnStart += (s, e) =>
            {
                // A start makes the player bar visible and shows the pause button in place of
                // play.
                this.IsAudioPlayerVisible = true;
                this.IsAudioPlayerCanPause = true;
                this.IsAudioPlayerCanPlay = false;
                this.AudioPlayerCaption =  this.FormatAudioPlayerTitle(e.Position, e.Length, e.Title);
            };

            WindowsAudioPlayer.Instance.OnProgress += (s,e) => 
            {
                // The error text arrives in e.Title and is shown through BeginInvoke, so the
                // handler returns without waiting for the message box to be dismissed.
                if(e.State == AudioPlayerState.Error)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(()=>
                        MessageBox.Show(Application.Current.MainWindow, e.Title,"",
                            MessageBoxButton.OK, MessageBoxImage.Error)));
                }

                // Each flag mirrors one state, so at most one of pause, play and loading is true,
                // and any other state clears all three.
                this.IsAudioPlayerCanPause = e.State == AudioPlayerState.Started;
                this.IsAudioPlayerCanPlay = e.State == AudioPlayerState.Stopped;
                this.IsAudioPlayerLoading = e.State == AudioPlayerState.Loading;

                // Loading forces the bar visible. No progress state hides it; only the stop
                // command does.
                if(this.IsAudioPlayerLoading)
                {
                    this.IsAudioPlayerVisible = true;
                }

                this.AudioPlayerCaption = this.FormatAudioPlayerTitle(e.Position, e.Length, e.Title);
            };

            // A stop swaps the buttons back but leaves the bar visible, so the play command can
            // replay the current track.
            WindowsAudioPlayer.Instance.OnStop += (s, e) =>
            {
                this.IsAudioPlayerCanPause = false;
                this.IsAudioPlayerCanPlay = true;
            };
        }

        /// <summary>
        /// Формирует строку для заголовка аудио проигрывателя
        /// </summary>
        private string FormatAudioPlayerTitle(TimeSpan position, TimeSpan length, string title)
        {
            // Hours is only the hour component of the TimeSpan, so whole days do not appear in
            // this field.
            var pos = String.Format("{0:d2}:{1:d2}:{2:d2}", position.Hours, position.Minutes, position.Seconds);
            var len = String.Format("{0:d2}:{1:d2}:{2:d2}", length.Hours, length.Minutes, length.Seconds);

            // For a position of 65 seconds and a length of 200 seconds, the result is "00:01:05 -
            // 00:03:20".
            return String.Format("{0} - {1}", pos, len, title);
        }

        #endregion Public

        #region Properties

        public string Title
        {
            get { return _title; }
            set { this.SetProperty(ref this._title, value); }
        }

        public string AudioPlayerCaption
        {
            get { return _audioPlayerCaption; }
            set { this.SetProperty(ref this._audioPlayerCaption, value); }
        }

        public System.Windows.Input.ICommand AudioPlayerStopCommand
        {
            get { return _stopPlayerCommand; }
            set { this.SetProperty(ref this._stopPlayerCommand, value); }
        }

        /// <summary>
        /// Stopping from the UI also hides the player bar, whereas the OnStop handler only swaps
        /// the buttons.
        /// </summary>
        private void StopPlayerCommand(object obj)
        {
            WindowsAudioPlayer.Instance.Stop();
            this.IsAudioPlayerVisible = false;
        }

        public System.Windows.Input.ICommand AudioPlayerPlayCommand
        {
            get { return _playPlayerCommand; }
            set { this.SetProperty(ref this._playPlayerCommand, value); }
        }

        /// <summary>
        /// Play and pause only call the player; the button flags change later, when the player
        /// raises its events.
        /// </summary>
        private void PlayPlayerCommand(object obj)
        {
            WindowsAudioPlayer.Instance.PlayCurrent();
        }

        public System.Windows.Input.ICommand AudioPlayerPauseCommand
        {
            get { return _pausePlayerCommand; }
            set {this.SetProperty(ref this._pausePlayerCommand, value); }
        }

        private void PausePlayerCommand(object obj)
        {
            WindowsAudioPlayer.Instance.Pause();
        }

        public bool IsAudioPlayerVisible
        {
            get { return _isAudioPlayerVisible; }
            set { this.SetProperty(ref this._isAudioPlayerVisible, value); }
        }

        public bool IsAudioPlayerCanPlay
        {
            get { return _isAudioPlayerCanPlay; }
            set { this.SetProperty(ref this._isAudioPlayerCanPlay, value); }
        }

        public bool IsAudioPlayerLoading
        {
            get { return _isAudioPlayerLoading; }
            set { this.SetProperty(ref this._isAudioPlayerLoading, value); }
        }

        public bool IsAudioPlayerCanPause
        {
            get { return _isAudioPlayerCanPause; }
            set { this.SetProperty(ref this._isAudioPlayerCanPause, value); }
        }

        public IUserInteractionService UserInteractionService { get { return this._userInteractionService; } }

        public System.Windows.Input.ICommand ClosingCommand
        {
            get
            {
                return _closingCommand;
            }
        }

        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return _closeCommand;
            }
        }

        /**
         * Коллекция страниц данной вкладуи.
         * */
        public System.Collections.ObjectModel.ObservableCollection<PageViewModel> Pages
        {
            get { return _pages; }
            protected set { this.SetProperty(ref _pages, value); }
        }

        /**
         * Активная страница вкладки.
         * */
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                var newIndex = value;

                // Если пользователь кликает по существующей вкладке, то ничего не обновляем.
                if (_selectedIndex == newIndex)
                {
                    // Reselecting the current index still raises PropertyChanged so the bound
                    // control rereads the value, but no page is stopped and no tab is created.
                    RaisePropertyChanged("SelectedIndex");
                    return;
                }

                //// Если текущая вкладка не выбрана, то предыдущий контекст не останавливаем.
                if (_selectedIndex != -1 && _selectedIndex < Pages.Count)
                {
                    // The page being left gets its media overlay stopped first. The check skips -1
                    // and any index left at or beyond the end after a removal.
                    Pages[_selectedIndex].StopMediaOverlayCommand.Execute(this);
                }

                // Selecting the last entry, the new-page tab, inserts a blank page before it. For
                // example, Pages [A, B, +] with 0 selected and a click on 2 gives [A, B, blank, +]
                // with index 2 selected. A current index of -1 suppresses this branch.
                if (_selectedIndex != -1 && newIndex == _pages.Count - 1)
                {
                    //В случае, если пользователь кликает на вкладку "+", то создается новая вкладка
                    string uriEmpty = string.Empty;
                    // Before the insert, _selectedIndex is set to newIndex + 1, the position of
                    // the "+" entry after the insert. A set with that value made during the
                    // collection change then meets the equal-value branch instead of creating a
                    // second page.
                    PageViewModel pageVeiwModel = CreatePage(uriEmpty);

                    //Значение присваивается напрямую и без валидации, во избежании перезагрузки новой страницы
                    _selectedIndex = newIndex + 1;

                    // Вставляем новую вкладку на место последней вкладки "+"
                    Pages.Insert(_pages.Count - 1, pageVeiwModel);
                }

                //Изменение активной страницы.
                _selectedIndex = newIndex;

                // Остановка учета использования контента при переходе на другую вкладку
                if (_contentClientService.AuthorizationProvider.IsAuthorized == true)
                {
                    // While signed in, content usage tracking is stopped on every real tab change,
                    // whichever page becomes active.
                    _contentClientService.ContentUsageTracker.StopAsync();
                }

                RaisePropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// Открыть в новой вкладке
        /// </summary>
        private void NewTab(Uri uri)
        {
            // The new page goes just before the "+" entry, so its index is Count - 2 and the
            // setter does not treat it as a "+" click. For example, [A, +] becomes [A, new, +] and
            // index 1 is selected.
            PageViewModel pageViewModel = CreatePage(uri.ToString());
            Pages.Insert(_pages.Count-1, pageViewModel);
            SelectedIndex = _pages.IndexOf(pageViewModel);
        }

        /// <summary>
        /// Открыть в новом всплывающем окне
        /// </summary>
        private void NewWindow(Uri uri)
        {
            string strWidth = null;
            string strHeight = null;
            // Both helpers take the URI by reference, so the page is created from the URI as they
            // leave it.
            strWidth = UriHelper.ExtractWidth(ref uri);
            strHeight = UriHelper.ExtractHeight(ref uri);

            PageViewModel pageViewModel = CreatePage(uri.ToString());
            var popupWindow = new PopupWindow();

            int intWith;
            // A missing or non-numeric value keeps the popup window's own size.
            if (strWidth != null && int.TryParse(strWidth, out intWith))
                popupWindow.Width = intWith;

            int intHeith;
            if (strHeight != null && int.TryParse(strHeight, out intHeith))
                popupWindow.Height = intHeith;

            popupWindow.Topmost = true;
            popupWindow.DataContext = pageViewModel;

            // Any width or height found in the URI, even a non-numeric one, opens the popup with
            // ShowDialog, which blocks until the popup closes; otherwise Show opens it modeless.
            if (strWidth != null || strHeight != null)
                popupWindow.ShowDialog();
            else
                popupWindow.Show();
        }

        private PageViewModel CreatePage(string url, bool isCloseable = true)
        {
            // Every page gets this tab as its navigator and the shared resource factory. The
            // Closed subscription is removed again in PageOnClosed.
            PageViewModel pageViewModel = new PageViewModel(this, UserInteractionService, _authManagerService, _webBrowserManagerService, _applicationService, _dataProviderService, _contentClientService, _resourceFactory) { Url = url, IsCloseable = isCloseable };
            pageViewModel.Closed += PageOnClosed;
            return pageViewModel;
        }

        public IList<Client.Wpf.Navigator.IResource> History
        {
            // Returns null, as CurrentResource does, because this navigator keeps no history of
            // its own; callers must handle null.
            get { return null; }
        }

        public Client.Wpf.Navigator.IResource CurrentResource
        {
            get { return null; }
        }

        /// <summary>
        /// Only NewWindow opens a popup. Self and every other target open a new tab, so this
        /// navigator never replaces a page. The task completes after NewTab or NewWindow returns,
        /// which for a modal popup is after the popup closes.
        /// </summary>
        public async Task GoTo(Uri uri, Client.Wpf.Navigator.NavigationTarget target = Client.Wpf.Navigator.NavigationTarget.Self)
        {
            if (target == Client.Wpf.Navigator.NavigationTarget.NewWindow)
            {
                NewWindow(uri);
            }
            else
            {
                NewTab(uri);
            }
            await Task.Delay(0);
        }

        /// <summary>
        /// Back, forward and reload do nothing and return completed tasks, matching CanGoBack and
        /// CanGoForward, which are always false.
        /// </summary>
        public Task GoBack()
        {
            return Task.Delay(0);
        }

        public Task GoForward()
        {
            return Task.Delay(0);
        }

        public Task Reload()
        {
            return Task.Delay(0);
        }

        public bool CanGoBack
        {
            get { return false; }
        }

        public bool CanGoForward
        {
            get { return false; }
        }

        public async Task ForkHistory(Uri uri)
        {
            await Task.Delay(0);
        }

        public bool IsNavigating { get; set; }

        /// <summary>
        /// Показывает есть, идет загрузка первоначальных страниц
        /// </summary>
        public bool IsInitializing
        {
            get { return _isInitializing; }
            set { this.SetProperty(ref this._isInitializing, value); }
        }

        #endregion Properties

        #region Действия и методы

        /**
         * Обрабатывает запрос на закрытие окна: отменяет его и выполняет
         * закрытие асинхронно через диспетчер.
         * */
        private void ClosingAction(System.ComponentModel.CancelEventArgs e)
        {
            // The second Closing event, raised by CheckAndCloseAsync's own Close call, finds the
            // flag set and lets the window close.
            if (_closingConfirmed) { return; }
            //Отмена текущего закрытия окна
            e.Cancel = true;
            // The real close is posted to the dispatcher, so it runs after this Closing handler
            // has returned with the close cancelled.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() => CheckAndCloseAsync(CancellationToken.None)));
        }

        private void CloseAction()
        {
        }

        /// <summary>
        /// Обрабатывает событие закрытия страницы.
        /// </summary>
        private void PageOnClosed(object sender, PageClosedEventArgs args)
        {
            ((PageViewModel)sender).Closed -= PageOnClosed;

            // For example, closing B in [A, B, C, +] gives [A, C, +] and selects index 0, which is
            // A.
            var oldIndex = Pages.IndexOf(args.Page);
            // Setting the raw field to the "+" index first makes the setter below see a changed
            // value. After RemoveAt, that index equals Count, so the setter skips stopping an
            // overlay on a shifted page.
            _selectedIndex = Pages.Count - 1;

            Pages.RemoveAt(oldIndex);

            // Closing the only real page in [A, +] leaves [+]. Selecting 0 then takes the "+" path
            // in the setter, which inserts a blank page and yields [blank, +].
            SelectedIndex = Math.Max(oldIndex - 1, 0);

            // If only the "+" entry remains, a blank page is inserted at 0. Setting _selectedIndex
            // to -1 makes the setter skip both the overlay stop and the "+" branch, so no second
            // page is added.
            if (Pages.Count == 1)
            {
                PageViewModel pageViewModel = CreatePage("");

                _selectedIndex = -1;
                Pages.Insert(0, pageViewModel);
                SelectedIndex = Pages.IndexOf(pageViewModel);
            }
        }

        /**
         * Выполнить закрытие главного окна.
         * */
        private System.Threading.Tasks.Task<bool> CheckAndCloseAsync(CancellationToken cancellationToken)
        {
            // The flag is set before Close so that ClosingAction lets the resulting Closing event
            // through. The returned task is already completed.
            _closingConfirmed = true;
            Application.Current.MainWindow.Close();
            return Task.FromResult(true);
        }

        #endregion Действия и методы

        #region Обработчики событий

        /// <summary>
        /// A status change from the test service reruns the same check on the dispatcher, outside
        /// the timer's schedule.
        /// </summary>
        void ConnectionTestService_ConnectionStatusChanged(object sender, EventArgs e)

        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
            {
                CheckServierConnection_TimerCallback(null, EventArgs.Empty);
            }));
        }

        /// <summary>
        /// The timer is stopped while the awaited checks run, so ticks do not overlap. The finally
        /// restarts it only when checks are enabled; when they are disabled, a check runs only when
        /// the test service reports a status change.
        /// </summary>
        private async void CheckServierConnection_TimerCallback(object sender, EventArgs o)
        {
            _checkServerConnectionTimer.Stop();
            try
            {
                bool connectionToServiceEstablished = false;
                bool connectionToWebEstablished = false;

                // When signed in, the web check runs only if the service is reachable; when signed
                // out, both checks always run.
                if (_contentClientService.AuthorizationProvider.IsAuthorized)
                {

                    //Приоритет отдается проверке данных о подключении, полученных от сервиса проверки подключений.
                    connectionToServiceEstablished = await _contentClientService.CheckConnectionProvider.CheckConnectionToService();
                    if (connectionToServiceEstablished)
                        connectionToWebEstablished = await _contentClientService.CheckConnectionProvider.CheckConnectionToWeb();
                }
                else
                {
                    //Приоритет отдается проверке данных о подключении, полученных от сервиса проверки подключений.
                    connectionToServiceEstablished = await _contentClientService.CheckConnectionProvider.CheckConnectionToService();
                    connectionToWebEstablished = await _contentClientService.CheckConnectionProvider.CheckConnectionToWeb();

                }


                // Both checks must succeed. The notification is hidden only on a change from
                // failure to success, and because the flag starts false, the first successful
                // check also hides it.
                if (connectionToServiceEstablished & connectionToWebEstablished)
                {
                    //Если подключение установлено и прежде не было подключения
                    if (!_lastServerConnectionEstablished)
                    {
                        // Если сервер был недоступен очищаем сообщения об ошибках.
                        UserInteractionService.HideSimpleUserNotification();
                        // Флаг, указываем, что подключение было успешно установлено.
                        _lastServerConnectionEstablished = true;
                    }
                }
                else
                {
                    _lastServerConnectionEstablished = false;
                    if (_settingsService.ConnectionCheckEnabled)
                    {
                        // A service failure decides the message: with the service down it is
                        // ConnectionToServiceNotEstablished, and with the service up but the web
                        // down it is ConnectionToWebNotEstablished. The failure flag is reset even
                        // when notifications are off.
                        var message = (!connectionToServiceEstablished ?
                            Properties.Strings.ConnectionToServiceNotEstablished :
                            Properties.Strings.ConnectionToWebNotEstablished);
                        UserInteractionService.ShowSimpleUserNotification(message);
                    }
                }

            }
            finally
            {
                if (_settingsService.ConnectionCheckEnabled)
                {
                    _checkServerConnectionTimer.Start();
                }
            }
        }

        #endregion Обработчики событий
    }
}
