using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Client.Windows.Common;
using Client.Windows.Common.Services;
using MvvmCross.Platform;
using Strings = global::Client.Wpf.Properties.Strings;
using Client.Wpf.Navigator;

namespace Client.Wpf.ViewModel
{
    /**
     * Класс для управления страницей.
     */
    public abstract class PageBaseViewModel : BaseViewModel, Client.Wpf.Navigator.IResource
    {
        private string _owner;
        private Uri _uri;

        private bool _isCalnorex;
        private int _calnorexPage;
        private string _title;
        private bool _isLoaded;
        private bool _isSuspend;
        private bool _isPostsFeedSupport;
        private bool _isPostsFeedVisible;
        private object _content;
        private object _presentationContent;
        private object _toolBarContent;
        private ICommand _gotoCalnorexPrintableCommand;
        private ICommand _gotoCalnorexElectronicCommand;

        /// <summary>
        /// ContentClientService comes from the Mvx container rather than the arguments, so it must
        /// be registered before any page is constructed. Setting Uri here raises UriChanged before
        /// anyone can have subscribed.
        /// </summary>
        protected PageBaseViewModel(Uri uri, INavigator rootNavigator, IUserInteractionService userInteractionService)
        {
            ContentClientService = Mvx.GetSingleton<IContentClientService>();

            Uri = uri;
            RootNavigator = rootNavigator;
            UserInteractionService = userInteractionService;
            IsPresentationSupport = true;

            _gotoCalnorexElectronicCommand = new RelayCommand(GotoCalnorexElectronicExecute);
            _gotoCalnorexPrintableCommand = new RelayCommand(GotoCalnorexPrintableExecute);
        }

        /**
         * Навигатор верхнего уровня.
         * Объект имеющий методы для перехода от ресурса к ресурсу.
         * */
        protected Client.Wpf.Navigator.INavigator RootNavigator { get; }

        /// <summary>
        /// Объект взаимодействия с пользовательским интерфейсом
        /// </summary>
        protected IUserInteractionService UserInteractionService { get; }

        /// <summary>
        /// Сервис клиента контента.
        /// </summary>
        protected IContentClientService ContentClientService { get; }

        /// <summary>
        /// When true, IsLoaded does not start content usage tracking for the page.
        /// </summary>
        public abstract bool IsUseless { get; }

        public string Owner
        {
            get { return _owner; }
            set { SetProperty(ref _owner, value); } }

        public Uri Uri
        {
            get { return _uri; }
            protected set
            {
                SetProperty(ref _uri, value);
                // The check uses the path only, without the fragment. For example,
                // /book/index.prosvcontent.html counts as an Calnorex page.
                IsCalnorex = value != null && value.AbsolutePath.Contains(".prosvcontent.");
                // Raised on every assignment, even when SetProperty found the value unchanged.
                OnUriChanged(new UriChangedEventArgs(_uri));
            }
        }

        public bool IsCalnorex
        {
            get { return _isCalnorex; }
            set { SetProperty(ref _isCalnorex, value); }
        }

        public int CalnorexPage
        {
            get { return _calnorexPage; }
            set { SetProperty(ref _calnorexPage, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public virtual bool HasMediaOverlay { get { return false; } }
        public virtual bool IsMediaOverlayActive { get { return false; } }

        public bool IsLoaded
        {
            get { return _isLoaded; }
            set
            {
                SetProperty(ref _isLoaded, value);

                // Tracking starts each time IsLoaded is set to true while the page is authorized
                // and not useless. A null Title is sent as an empty string.
                if (!IsUseless && _isLoaded && Uri != null && ContentClientService.AuthorizationProvider.IsAuthorized)
                    ContentClientService.ContentUsageTracker.StartAsync(Uri.ToString(), Title ?? string.Empty);
            }
        }

        public bool IsSuspend
        {
            get { return _isSuspend; }
            set
            {
                SetProperty(ref _isSuspend, value);
                // Suspending stops tracking, but resuming does not restart it. Only IsLoaded
                // starts it.
                if (_isSuspend && ContentClientService.AuthorizationProvider.IsAuthorized)
                    ContentClientService.ContentUsageTracker.StopAsync();
            }
        }

        /// <summary>
        /// Признак, что страница поддерживает режим презентации
        /// </summary>
        public bool IsPresentationSupport { get; protected set; }

        /// <summary>
        /// Признак, что страница поддерживает ленту событий
        /// </summary>
        public bool IsPostsFeedSupport
        {
            get { return _isPostsFeedSupport; }
            set { SetProperty(ref _isPostsFeedSupport, value); }
        }

        /// <summary>
        /// Признак, что лента событий отображается
        /// </summary>
        public bool IsPostsFeedVisible
        {
            get { return _isPostsFeedVisible; }
            set { SetProperty(ref _isPostsFeedVisible, value); }
        }

        protected virtual object GetContent()
        {
            return new object();
        }

        public object Content
        {
            // GetContent runs lazily, once. Assigning null makes the next read create the content
            // again.
            get { return _content ?? (_content = GetContent()); }
            set { SetProperty(ref _content, value); }
        }

        /// <summary>
        /// Контент для размещения в режиме презентации
        /// </summary>
        public object PresentationContent
        {
            get { return _presentationContent; }
            set { SetProperty(ref _presentationContent, value); }
        }

        /// <summary>
        /// Кастомное наполнение панели инструментов
        /// </summary>
        public object ToolBarContent
        {
            get { return _toolBarContent; }
            set { SetProperty(ref _toolBarContent, value); }
        }

        #region Commands

        #region GotoCalnorex* Command

        /// <summary>
        /// Доступ к печатной версии учебника
        /// </summary>
        public ICommand GotoCalnorexPrintableCommand { get { return _gotoCalnorexPrintableCommand; } }

        /// <summary>
        /// Доступ к электронной версии учебника
        /// </summary>
        public ICommand GotoCalnorexElectronicCommand { get { return _gotoCalnorexElectronicCommand; } }

        #endregion

        #endregion

        #region Events

        public event EventHandler<ResourceClosedEventArgs> Closed;

        protected virtual void OnClosed(ResourceClosedEventArgs e)
        {
            // The handler is copied first, so an unsubscribe between the check and the call cannot
            // cause a null invocation.
            var handler = Closed;
            handler?.Invoke(this, e);
        }

        public event EventHandler<UriChangedEventArgs> UriChanged;

        protected virtual void OnUriChanged(UriChangedEventArgs e)
        {
            var handler = UriChanged;
            handler?.Invoke(this, e);
        }

        #endregion

        #region Public

        /// <summary>
        /// Загрузка ресурса
        /// </summary>
        public abstract Task Load(bool refresh = false);

        /// <summary>
        /// Закрытие ресурса
        /// </summary>
        public abstract Task Close();

        /// <summary>
        /// Открыть слайд-шоу.
        /// Операция отложенного выполнения (загрузки ресурсов, инициализации и т.д.)
        /// </summary>
        public virtual async Task LoadPresentation()
        {
            // By default a page shows an error view as its presentation. Subclasses that support
            // presentations override this.
            PresentationContent = new View.ErrorPageView(Strings.ErrorMessagePresentationNotSupported);
            await Task.Delay(0);
        }

        /// <summary>
        /// Очистка ресурсов
        /// </summary>
        public virtual Task Clear() { return Task.FromResult(true); }

        /// <summary>
        /// Закрыть слайд-шоу
        /// Операция отложенного выполнения (загрузки ресурсов, инициализации и т.д.)
        /// </summary>
        public virtual async Task ClosePresentation()
        {
            PresentationContent = null;
            await Task.Delay(0);
        }

        /// <summary>
        /// Приостановить активность ресурса (например, для переключения вкладок)
        /// </summary>
        public virtual async Task Suspend()
        {
            IsSuspend = true;
            await Task.Delay(0);
        }

        /// <summary>
        /// Возобновить активность ресурса (например, после переключения вкладок)
        /// </summary>
        public virtual async Task Resume()
        {
            IsSuspend = false;
            await Task.Delay(0);
        }

        /// <summary>
        /// Включить фоновый режим контента, если таковой имеется
        /// </summary>
        public virtual async Task ExecuteMediaOverlay()
        { }

        /// <summary>
        /// Отключить фоновый режим контента, если таковой имеется
        /// </summary>
        public virtual async Task StopMediaOverlay()
        { }

        #endregion

        #region Private

        /// <summary>
        /// Разобрать номер страницы из Url
        /// </summary>
        protected void TryParseCalnorexPageFromUrl(string url)
        {
            // Адрес вида ".../index.prosvcontent.html#prosvpage=43": делим по решетке ("#"), затем по "=" и берем номер страницы
            if (url == null)
                return;

            // For ".../index.prosvcontent.html#prosvpage=43", CalnorexPage becomes 43. Only the
            // text after the first '#' is used; any further '#' segments are ignored.
            var splitedUrl = url.Split('#');
            if (splitedUrl.Length < 2)
                return; // Something wrong!

            var urlOnlyInfo = splitedUrl[1];
            var strPagesInfo = urlOnlyInfo.Split('=');
            // A fragment such as "a=b=c" splits into three parts and is ignored. Without a '='
            // there is nothing to parse.
            if (strPagesInfo.Length != 2)
                return; // Something wrong!

            var strCurrentPage = strPagesInfo[1];
            var currentPage = 1;
            // A non-numeric value leaves CalnorexPage unchanged; the initial 1 is only the TryParse
            // output slot.
            if (int.TryParse(strCurrentPage, out currentPage))
                CalnorexPage = currentPage;
        }

        #region GotoCalnorex* methods

        /// <summary>
        /// Переход к печатной версии учебника
        /// </summary>
        private void GotoCalnorexPrintableExecute(object o)
        {
            // The relative reference replaces the last path segment. For example,
            // ".../book/index.prosvcontent.html#prosvpage=43" becomes
            // ".../book/index.prosvcontent.pdf#page=43". Uri must be absolute for this
            // constructor.
            var newUrl = new Uri(Uri, $"index.prosvcontent.pdf#page={CalnorexPage}");

            // With the default target, the TabViewModel navigator opens the result in a new tab.
            // The returned task is not awaited.
            RootNavigator.GoTo(newUrl);
        }

        /// <summary>
        /// Переход к электронной версии учебника
        /// </summary>
        private void GotoCalnorexElectronicExecute(object o)
        {
            // This is the reverse of the printable switch. For example,
            // ".../book/index.prosvcontent.pdf" at page 43 becomes
            // ".../book/index.prosvcontent.html#prosvpage=43".
            var newUrl = new Uri(Uri, $"index.prosvcontent.html#prosvpage={CalnorexPage}");

            RootNavigator.GoTo(newUrl);
        }

        #endregion GotoCalnorex* methods

        #endregion
    }
}
