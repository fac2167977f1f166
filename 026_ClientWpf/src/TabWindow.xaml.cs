/*
 * Hosts a MahApps Metro window that shows and hides a modal progress dialog on request and extends
 * the desktop glass frame over its client area. View models raise interaction requests whose
 * context describes the blocking screen. The bound command routes each request to a handler that
 * closes any dialog it already has open before showing a new one. That handler copies message and
 * cancel-ability changes into the dialog and checks it for user cancellation on a timer. The glass
 * frame is recomputed on load and on every resize, and the window registers with the view-state
 * helper when loaded and unregisters when closed.
 */
using System;
using System.Drawing;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Client.Wpf.ViewModel;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Expression.Interactivity.Core;
using Microsoft.Win32;
using Client.Wpf.Helpers;
using Portable.Logger;
using Prism.Interactivity.InteractionRequest;
using Timer = System.Timers.Timer;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using ContentControl = System.Windows.Controls.ContentControl;

namespace Client.Wpf
{
    public partial class TabWindow : MetroWindow, IDisposable
    {
        #region private fields

        /// <summary>
        /// Controller of the progress dialog this window is showing, or null when none is open;
        /// replaced on each show request and cleared on hide.
        /// </summary>
        private ProgressDialogController _showedProgressDialogController;
        /// <summary>
        /// Repeating timer that checks the current dialog for cancellation; disposed whenever its
        /// dialog is replaced or hidden.
        /// </summary>
        private Timer _progressDialogTimer;

        #endregion

        #region .ctor

        public TabWindow()
        {
            // Created before InitializeComponent so the command already exists when the XAML is
            // loaded and bound.
            UiBlockingRequestCommand = new ActionCommand(o =>
            {
                UiBlockingRequestExecuteAsync(o as InteractionRequestedEventArgs);
            });
            InitializeComponent();
        }

        #endregion

        #region commands

        /// <summary>
        /// Being async void, any exception here, including the ArgumentException below, is raised
        /// on the dispatcher rather than returned to the command's caller.
        /// </summary>
        private async void UiBlockingRequestExecuteAsync(InteractionRequestedEventArgs e)
        {
            Dispatcher.VerifyAccess();
            var blockingScreenNotification = e.Context as IUIBlockingScreenNotification;
            if (blockingScreenNotification == null)
            {
                throw new ArgumentException("The InteractionRequestedEventArgs.Context must be setted as IUIBlockingScreenNotification.");
            }

            // Fields are copied to locals before any await, so the rest of this call works on the
            // dialog and timer it started with.
            var showedProgressDialogController = _showedProgressDialogController;
            var progressDialogTimer = _progressDialogTimer;
            if (blockingScreenNotification.Show)
            {
                // to avoid double progress dialog issue
                if (showedProgressDialogController != null && showedProgressDialogController.IsOpen)
                {
                    await showedProgressDialogController.CloseAsync();
                }

                // The old timer is stopped so it no longer checks a dialog that has been closed.
                progressDialogTimer?.Dispose();

                var isCancelableValue = blockingScreenNotification.IsCancelable;
                var metroDialogSettings = new MetroDialogSettings();
                // A custom cancel caption is applied only when the dialog is cancelable and a
                // non-empty text is given; otherwise the default caption stays.
                if (isCancelableValue && !string.IsNullOrEmpty(blockingScreenNotification.CancelableButtonText))
                {
                    metroDialogSettings.NegativeButtonText = blockingScreenNotification.CancelableButtonText;
                }

                _showedProgressDialogController = showedProgressDialogController = await DialogManager.ShowProgressAsync(this, blockingScreenNotification.Title, blockingScreenNotification.Message, isCancelableValue, metroDialogSettings);
                // No progress value is reported, so the bar runs in indeterminate mode.
                showedProgressDialogController.SetIndeterminate();

                // These events may be raised off the UI thread, so the new value is read at once
                // and the dialog update is marshalled with BeginInvoke; each handler stays bound
                // to the controller created by this call.
                blockingScreenNotification.CancelableChanged += (sender, args) =>
                {
                    var isCancelableValue1 = blockingScreenNotification.IsCancelable;
                    Dispatcher.BeginInvoke(new Action(() => { showedProgressDialogController.SetCancelable(isCancelableValue1); }));
                };

                blockingScreenNotification.MessageChanged += (sender, args) =>
                {
                    var messageValue = blockingScreenNotification.Message;
                    Dispatcher.BeginInvoke(new Action(() => { showedProgressDialogController.SetMessage(messageValue); }));
                };

                // Ticks every 500 ms on a thread-pool thread; once the user presses cancel, Cancel
                // is called on every tick until a hide request disposes the timer.
                var timer = new Timer(500);
                timer.AutoReset = true;
                timer.Enabled = true;
                timer.Elapsed += (sender, args) =>
                {
                    if (showedProgressDialogController.IsCanceled)
                    {
                        blockingScreenNotification.Cancel();
                    }
                };
                _progressDialogTimer = timer;
            }
            else
            {
                progressDialogTimer?.Dispose();
                // Nothing is awaited between copying the fields and this check, so the field and
                // the local hold the same controller here.
                if (_showedProgressDialogController != null)
                {
                    await showedProgressDialogController.CloseAsync();
                }
                _progressDialogTimer = null;
                _showedProgressDialogController = null;
            }
            // Runs only after the dialog has been shown or closed, so the requester continues once
            // the screen is in the requested state.
            e.Callback?.Invoke();
        }

        public ICommand UiBlockingRequestCommand { get; }

        #endregion
        
        #region Implementation of IDisposable

        public void Dispose()
        {
        }

        #endregion

        #region events handlers

        /// <summary>
        /// Registration here is paired with Unregister in the Closed handler.
        /// </summary>
        private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            ExtendWindowFrame();
            ViewStateHelper.Instance.Register(this);
        }

        private void ExtendWindowFrame()
        {
            // Version 6 and above have the desktop window manager; without it or without
            // composition, a white background is used instead of glass.
            if (Environment.OSVersion.Version.Major >= 6 && NonClientRegionApi.DwmIsCompositionEnabled())
            {
                try
                {
                    var windowHandle = new WindowInteropHelper(this).Handle;
                    var hsource = HwndSource.FromHwnd(windowHandle);
                    if (hsource != null)
                    {
                        if (hsource.CompositionTarget != null)
                        {
                            // A fully transparent composition background lets the extended frame
                            // show through the WPF content.
                            hsource.CompositionTarget.BackgroundColor = Color.FromArgb(0, 0, 0, 0);
                        }
                        var grap = Graphics.FromHwnd(windowHandle);
                        var dpiX = grap.DpiX;
                        var dpiY = grap.DpiY;
                        // Margins are in physical pixels, so logical sizes are scaled by DPI/96,
                        // and the top margin spans the whole height plus 5. Example: at 144 DPI
                        // and Height 600, top is Convert.ToInt32(907.5) = 908 and bottom
                        // Convert.ToInt32(7.5) = 8, as halves round to even.
                        var margins = new NonClientRegionApi.Margins {cxLeftWidth = Convert.ToInt32(0*(dpiX/96)), cxRightWidth = Convert.ToInt32(0*(dpiX/96)), cyTopHeight = Convert.ToInt32(((int)Height + 5)*(dpiY/96)), cyBottomHeight = Convert.ToInt32(5*(dpiY/96))};
                        NonClientRegionApi.DwmExtendFrameIntoClientArea(hsource.Handle, ref margins);
                    }
                }
                catch (DllNotFoundException)
                {
                    // The desktop window manager library could not be loaded, so the plain white
                    // fallback is used; any other failure is only logged.
                    Background = Brushes.White;
                }
                catch (Exception ex)
                {
                    Log.Error("ExtendWindowFrame failure {0}", ex.Message);
                }
            }
            else
            {
                Background = Brushes.White;
            }
        }

        private void MainWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The top margin depends on Height, so it must be recomputed on each size change.
            ExtendWindowFrame();
        }

        private void TabWindow_OnSourceInitialized(object sender, EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        private void TabWindow_OnClosed(object sender, EventArgs e)
        {
            ViewStateHelper.Instance.Unregister(this);
        }

        #endregion
    }
}
