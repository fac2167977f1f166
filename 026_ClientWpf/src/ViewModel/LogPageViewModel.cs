/*
 * Shows the client log in a page whose content is a LogPageView bound to the shared log entry
 * list. While loaded, a one-second timer calls DumpBuffer on the log listener.
 */
#region Using Directives

using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Client;
using Client.Windows.Common.DataProviders;
using Client.Wpf.Documents;
using Client.Wpf.Logging;
using Client.Wpf.Navigator;

#endregion

namespace Client.Wpf.ViewModel
{
    internal class LogPageViewModel : PageBaseViewModel
    {
        private DispatcherTimer _timer;

        #region ctor

        public LogPageViewModel(Uri uri, INavigator rootNavigator, IUserInteractionService userInteractionService) : base(uri, rootNavigator, userInteractionService)
        {
            Title = Properties.Strings.NavigationViewLogViewButtonText;
        }

        #endregion

        #region public overrides

        public override bool IsUseless { get { return true; } }

        #endregion

        #region public methods

        /// <summary>
        /// Task.Delay(0) returns a task that is already complete, so the method finishes
        /// synchronously. Because a DispatcherTimer is used, Tick runs on the dispatcher thread
        /// that created it.
        /// </summary>
        public override async Task Load(bool refresh)
        {
            Content = new View.LogPageView{ DataContext = ClientLogListener.Instance.LogEntries};
            IsLoaded = true;
            await Task.Delay(0);

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += _timer_Tick;
            _timer.IsEnabled = true;

        }

        void _timer_Tick(object sender, EventArgs e)
        {
            ClientLogListener.Instance.DumpBuffer();
        }

        public override async Task Close()
        {
            Content = null;
            IsLoaded = false;
            await Task.Delay(0);
        }

        #endregion
        /// <summary>
        /// The log menu entry is enabled for any client log level other than Disable.
        /// </summary>
        public static bool EnableMenuItem
        {
            get
            {
                return ClientLogListener.GetClientLogLevel() != LogLevel.Disable;
            }
        }
    }
}
