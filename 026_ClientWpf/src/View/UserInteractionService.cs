/*
 * Puts the WPF client's dialogs, notifications, file pickers, printing and modal blocking screen
 * behind IUserInteractionService and IUserMessageService, so view models can ask the user for
 * things without touching WPF or WinForms. Simple notifications and the blocking screen are sent
 * through two Prism InteractionRequest properties, and views listening on those requests display
 * them. Other prompts open a dialog directly and turn its result into a bool, a string or null.
 * Printing takes two steps: GetPrintDialog returns a PrintCallback, ShowDialogAsync collects the
 * user's choices, and PrintAsync on that result drives the page-by-page printing, with both steps
 * marshalled to the application's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Client.DataProviders.Portable;
using Client.Wpf.Navigator;
using Client.Wpf.Properties;
using Client.Wpf.ViewModel;
using Client.Windows.Common.Services;
using Microsoft.Win32;
using Prism.Interactivity.InteractionRequest;
using Application = System.Windows.Application;
using IWin32Window = System.Windows.Forms.IWin32Window;
using MessageBox = System.Windows.Forms.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace Client.Wpf.View
{
    /// <summary>
    /// Implements both services on one object, so the same instance can be passed as the
    /// interaction service to view models it creates, as RequestLeaseBinding does.
    /// </summary>
    internal class UserInteractionService : IUserInteractionService, IUserMessageService
    {
        /// <summary>
        /// The two interaction requests are created once here and are never replaced, so views can
        /// bind to them once and keep receiving every later Raise.
        /// </summary>
        public UserInteractionService()
        {
            SimpleNotificationRequest = new InteractionRequest<ISimpleUserNotification>();
            UiBlockingRequest = new InteractionRequest<IUIBlockingScreenNotification>();
        }

        #region IUserInteractionService

        /// <summary>
        /// Raises a notification with Show set to true; the timeout and image are passed through
        /// unchanged for the listening view to interpret.
        /// </summary>
        public void ShowSimpleUserNotification(string text, Uri imageUri = null, int timeout = -1)
        {
            var notification = new SimpleUserNotification
            {
                Title = text,
                ImageUri = imageUri,
                Timeout = timeout,
                Show = true
            };

            SimpleNotificationRequest.Raise(notification);
        }

        /// <summary>
        /// Hiding is signalled by a new notification whose Show is false, not by the instance that
        /// was used to show it.
        /// </summary>
        public void HideSimpleUserNotification()
        {
            var notification = new SimpleUserNotification
            {
                Show = false,
            };

            SimpleNotificationRequest.Raise(notification);
        }

        public async Task<string> OpenFileDialogAsync(string title, string defaultPath, IDictionary<string, string> extensions)
        {
            // Task.Delay(0) returns an already completed task, so the await continues
            // synchronously and the dialog is created and shown on the calling thread.
            await Task.Delay(0);

            var dialog = new OpenFileDialog();

            // Flattens each pair as description then pattern, matching the Filter format; for
            // example {"Images": "*.png", "All": "*.*"} becomes "Images|*.png|All|*.*".
            var filter = string.Join("|", extensions.SelectMany(e => new[] { e.Key, e.Value }));
            dialog.Filter = filter;

            var dialogResult = dialog.ShowDialog();
            // A cancelled dialog returns false, and the caller gets null instead of a path.
            if (dialogResult == false)
                return null;

            return dialog.FileName;
        }

        public async Task<string> SaveFileDialogAsync(string title, string defaultPath)
        {
            await Task.Delay(0);

            var dialog = new SaveFileDialog();

            var dialogResult = dialog.ShowDialog();
            if (dialogResult == false)
                return null;

            return dialog.FileName;
        }

        /// <summary>
        /// StartNew moves the work to a pool thread, and Dispatcher.Invoke then blocks that thread
        /// until the UI thread has shown and closed the message box, so the returned task completes
        /// only after the user dismisses it.
        /// </summary>
        public Task ShowMessageAsync(string title, string message)
        {
            return Task.Factory.StartNew(() =>
            {
                Action showDialog = () =>
                {
                    var owner = Application.Current.MainWindow;
                    System.Windows.MessageBox.Show(owner, message, title);
                };

                Application.Current.Dispatcher.Invoke(showDialog);
            });
        }

        /// <summary>
        /// The documentName argument does not reach the dialog; the printed document's name comes
        /// from PrintDialogSettings.DocumentName passed to ShowDialogAsync.
        /// </summary>
        public IPrintCallback GetPrintDialog(string documentName)
        {
            return new PrintCallback();
        }


        /// <summary>
        /// Loads the lease's item view model before building any UI, then hosts the binding view in
        /// a new modal window that closes when the view model raises Closed.
        /// </summary>
        public async Task<bool> RequestLeaseBinding(Uri leaseUri)
        {
            var itemViewModel = new CollectionItemViewModel(leaseUri, null, this, CollectionItemViewTarget.LeaseInfo);
            await itemViewModel.Load(false);

            var view = new CollectionItemBindingView();
            view.DataContext = itemViewModel;

            var window = new Window();
            window.Content = view;

            itemViewModel.Closed += (sender, args) =>
            {
                window.Close();
            };
            // ShowDialog blocks here until the window closes, so the check below sees the state
            // the user left behind.
            window.ShowDialog();

            // Binding counts as successful only when the loaded item ends up with a non-null
            // KeySn.
            return itemViewModel.CatalogItemDescription.KeySn != null;
        }

        /// <summary>
        /// The cancel option is offered only when button text is given. The returned Result lets
        /// the caller change the message or cancelability while the screen is up and watch its
        /// CancellationToken for the user's cancel.
        /// </summary>
        public async Task<IUiBlockResult> ShowUiBlock(string title, string message, string cancelButtonText)
        {
            var uiBlockingScreenNotification = new UiBlockingNotification()
            {
                Title = title,
                Message = message,
                Show = true,
                IsCancelable = !string.IsNullOrEmpty(cancelButtonText),
                CancelableButtonText = cancelButtonText
            };
            // RaiseAsync completes when the listener invokes the request's callback, so the caller
            // resumes only after the blocking screen has taken the notification.
            await UiBlockingRequest.RaiseAsync(uiBlockingScreenNotification);

            return uiBlockingScreenNotification.Result;
        }

        public async Task HideUiBlock()
        {
            var notification = new UiBlockingNotification()
            {
                Show = false
            };
            await UiBlockingRequest.RaiseAsync(notification);
        }

        public Task<string> InputBox(string title, string message, string defaultText, string textHint, string acceptButtonText = null, string cancelButtonText = null)
        {
            // Null button captions fall back to the localized OK and Cancel strings, and the
            // dialog is owned by the main window.
            UserInputDialog dialog = new UserInputDialog(title, message, defaultText, textHint, acceptButtonText ?? Strings.DialogOk, cancelButtonText ?? Strings.DialogCancel);
            return dialog.ShowDialogModalAsync(Application.Current.MainWindow);
        }

        public async Task<bool> Confirm(string title, string message)
        {
            await Task.Delay(0);

            // Uses the WinForms message box; only an explicit Yes yields true, so No or closing
            // the box both give false.
            var result = MessageBox.Show(message, title, MessageBoxButtons.YesNo);

            return result == DialogResult.Yes;
        }

        public void OpenFileInTheSystem(string path)
        {
            System.Diagnostics.Process.Start(path);
        }

        #endregion

        #region implementation IUserMessageService

        public async Task<bool> NotifyNewVersionAvailable(string version)
        {
            await Task.Delay(0);

            // The localized message is a format string whose {0} receives the version number; the
            // same pattern is repeated in the two methods below.
            var result = MessageBox.Show(string.Format(Strings.DialogMessageNewVersionAvailable, version),
                Strings.DialogMessageCaption, MessageBoxButtons.YesNo);

            return result == DialogResult.Yes;
        }

        public async Task<bool> ConfirmInstallNewVersion(string version)
        {
            await Task.Delay(0);

            var result = MessageBox.Show(string.Format(Strings.DialogMessageConfirmInstallNewVersion, version),
                Strings.DialogMessageCaption, MessageBoxButtons.YesNo);

            return result == DialogResult.Yes;

        }

        public async Task<bool> ConfirmShutdownForInstallNewVersion(string version)
        {
            await Task.Delay(0);

            var result = MessageBox.Show(string.Format(Strings.DialogMessageConfirmShutdownForInstallNewVersion, version),
                Strings.DialogMessageCaption, MessageBoxButtons.YesNo);

            return result == DialogResult.Yes;
        }


        /// <summary>
        /// Prefills the dialog with any login already in par. Only when the dialog returns true are
        /// the entered login and password written back into par, so a cancel leaves par unchanged
        /// and returns false.
        /// </summary>
        public async Task<bool> RequestProxyAuthorization(ProxyAuthorizationParameters par)
        {
            await Task.Delay(0);
            var authForm = new RequestProxyCredentialsDialog();
            if (par.Login != null)
            {
                authForm.Login = par.Login;
            }
            var result = authForm.ShowDialog();
            if (result == true)
            {
                par.Login = authForm.Login;
                par.Password = authForm.Password;
                return true;
            }
            return false;
   }

        #endregion

        /// <summary>
        /// Views bind to this request to show or hide simple notifications raised by
        /// ShowSimpleUserNotification and HideSimpleUserNotification.
        /// </summary>
        public InteractionRequest<ISimpleUserNotification> SimpleNotificationRequest { get; }
        /// <summary>
        /// Views bind to this request to show or hide the blocking screen raised by ShowUiBlock and
        /// HideUiBlock.
        /// </summary>
        public InteractionRequest<IUIBlockingScreenNotification> UiBlockingRequest { get; }

        #region Notification classes

        /// <summary>
        /// Is the object passed to the blocking screen view. It owns the CancellationTokenSource,
        /// and the view's Cancel call trips the same token that the caller holds through Result.
        /// </summary>
        private sealed class UiBlockingNotification : IUIBlockingScreenNotification
        {
            private readonly CancellationTokenSource _cancellationTokenSource;

            public UiBlockingNotification()
            {
                _cancellationTokenSource = new CancellationTokenSource();
                // Result is built with this instance and the shared token, so a caller's
                // SetMessage or SetCancelable reaches the screen through the change events below.
                Result = new UiBlockResult(this, _cancellationTokenSource.Token);
            }

            public IUiBlockResult Result { get; }

            #region IUiNotification

            public string Title { get; set; }
            public object Content { get; set; }

            public bool Show { get; set; }

            #endregion

            #region IUiBlockingNotification

            public string Message { get; set; }
            public event EventHandler MessageChanged;
            public CancellationToken CancellationToken => _cancellationTokenSource.Token;

            public bool IsCancelable { get; set; }
            public event EventHandler CancelableChanged;
            public string CancelableButtonText { get; set; }

            public void Cancel()
            {
                _cancellationTokenSource.Cancel();
            }

            /// <summary>
            /// Updates Message and then raises MessageChanged, so a screen already on display can
            /// refresh its text.
            /// </summary>
            public void SetMessage(string message)
            {
                Message = message;
                OnMessageChanged();
            }

            /// <summary>
            /// Like SetMessage, changes cancelability and raises CancelableChanged for the
            /// displayed screen.
            /// </summary>
            public void SetCancelable(bool cancelable)
            {
                IsCancelable = cancelable;
                OnCancelableChanged();
            }


            #endregion

            private void OnMessageChanged()
            {
                MessageChanged?.Invoke(this, EventArgs.Empty);
            }

            private void OnCancelableChanged()
            {
                CancelableChanged?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// Is the handle given back to the ShowUiBlock caller. It exposes only the token and
            /// the two setters, and each setter forwards to the parent notification.
            /// </summary>
            private class UiBlockResult : IUiBlockResult
            {
                private readonly UiBlockingNotification _parent;

                public UiBlockResult(UiBlockingNotification parent, CancellationToken cancellationToken)
                {
                    _parent = parent;
                    CancellationToken = cancellationToken;
                }

                public CancellationToken CancellationToken { get; }

                public void SetMessage(string message)
                {
                    _parent.SetMessage(message);
                }

                public void SetCancelable(bool cancelable)
                {
                    _parent.SetCancelable(cancelable);
                }
            }
        }

        /// <summary>
        /// Carries the title, image and timeout of a simple notification to the listening view,
        /// with Show telling whether to display or hide it.
        /// </summary>
        private class SimpleUserNotification : ISimpleUserNotification
        {
            #region implementation ISimpleNotification

            public string Title { get; set; }

            public object Content { get; set; }
            public Uri ImageUri { get; set; }

            public int Timeout { get; set; }

            public bool Show { get; set; }

            #endregion
        }

        /// <summary>
        /// Runs the print flow. ShowDialogAsync produces a PrintDialogResult, and that result's
        /// PrintAsync calls back into this instance to print the document the dialog configured.
        /// </summary>
        private class PrintCallback : IPrintCallback
        {
            #region Implementation of IPrintCallback

            public async Task<IPrintDialogResult> ShowDialogAsync(PrintDialogSettings settings)
            {
                // InvokeAsync runs the dialog on the application's dispatcher thread, so
                // ShowDialogAsync may be awaited from any thread.
                var res = await Application.Current.Dispatcher.InvokeAsync(
                    () => ShowDialogInternal(this, settings)
                );

                return res;
            }

            private static IPrintDialogResult ShowDialogInternal(PrintCallback parent, PrintDialogSettings settings)
            {
                var printDocument = new PrintDocument() { DocumentName = settings.DocumentName };

                // Assigning Document makes the dialog read and write the document's
                // PrinterSettings, which is why GetResultFrom and PrintInternal later read choices
                // from printDocument.
                var printDialog = new PrintDialog();

                printDialog.Document = printDocument;
                printDialog.AllowCurrentPage = settings.AllowCurrentPage;
                printDialog.AllowPrintToFile = settings.AllowPrintToFile;
                printDialog.AllowSelection = settings.AllowSelection;
                printDialog.AllowSomePages = settings.AllowSomePages;
                printDialog.UseEXDialog = true;

                printDialog.PrinterSettings.FromPage = settings.FromPage;
                printDialog.PrinterSettings.ToPage = settings.ToPage;
                printDialog.PrinterSettings.MinimumPage = settings.MinimumPage;
                printDialog.PrinterSettings.MaximumPage = settings.MaximumPage;

                // Wraps the WPF main window's handle so the WinForms dialog has it as its owner.
                var help = new WindowWrapper(Application.Current.MainWindow);


                var dialogResult = printDialog.ShowDialog(help) == DialogResult.OK;
                // A result is returned even when the user cancels, with Successed false; the page
                // range and paper size are filled in only after OK.
                var result = new PrintDialogResult(parent, printDocument, dialogResult);
                if (dialogResult)
                {
                    GetResultFrom(result, printDocument);
                }

                return result;
            }

            /// <summary>
            /// Adapts a WPF Window to the WinForms IWin32Window owner interface by taking its
            /// native handle through WindowInteropHelper.
            /// </summary>
            private class WindowWrapper : IWin32Window
            {
                public WindowWrapper(Window window)
                {
                    Handle = new WindowInteropHelper(window).Handle;
                }

                public IntPtr Handle { get; }
            }


            /// <summary>
            /// Holds the dialog outcome and the configured PrintDocument so that PrintAsync prints
            /// exactly what the user chose.
            /// </summary>
            private class PrintDialogResult : IPrintDialogResult
            {
                private readonly PrintCallback _printCallback;

                public PrintDialogResult(PrintCallback printCallback, PrintDocument printDocument, bool successed)
                {
                    _printCallback = printCallback;
                    PrintDocument = printDocument;
                    Successed = successed;
                }

                public bool Successed { get; }

                public Size PageSize { get; set; }
                public PrintPageRangeType PageRangeType { get; set; }
                public int FromPage { get; set; }
                public int ToPage { get; set; }
                public Size PaperSize { get; set; }

                internal PrintDocument PrintDocument { get; }

                public Task PrintAsync(PrintPageDelegate printDelegate, object state)
                {
                    return _printCallback.PrintAsync(this, printDelegate, state);
                }
            }

            /// <summary>
            /// Prints on the dispatcher thread, and the returned task completes when PrintInternal
            /// has returned.
            /// </summary>
            private async Task PrintAsync(PrintDialogResult printDialogResult, PrintPageDelegate printDelegate, object state)
            {
                await Application.Current.Dispatcher.InvokeAsync(() => PrintInternal(printDialogResult, printDelegate, state));
            }

            /// <summary>
            /// Hooks a PrintPage handler that converts each page's bounds to a WPF Rect and asks
            /// printDelegate to draw page number index; the delegate's return value decides whether
            /// another page follows.
            /// </summary>
            private static void PrintInternal(PrintDialogResult printDialogResult, PrintPageDelegate printDelegate, object state)
            {
                var printDocument = printDialogResult.PrintDocument;

                // The page counter lives in a one-element array captured by the handler. It starts
                // at 0 and is incremented after each page, so a delegate returning true, true,
                // false draws pages 0, 1 and 2 and then stops.
                var itemIndex = new int[1];
                printDocument.PrintPage += (sender, args) =>
                {
                    var index = itemIndex[0];
                    var pageBounds = args.PageBounds;
                    var rectangle = new Rect(pageBounds.X, pageBounds.Y, pageBounds.Width, pageBounds.Height);
                    var pageSettings = new PrintPageSettings(rectangle, args.Graphics, index, state);
                    var hasMorePages = printDelegate(pageSettings);
                    args.HasMorePages = hasMorePages;
                    itemIndex[0]++;
                };

                // Print runs the PrintPage events until the delegate returns false.
                printDocument.Print();
            }



            /// <summary>
            /// Maps the WinForms PrintRange to the portable PrintPageRangeType, with Selection
            /// mapped to Current. Any other value throws ArgumentOutOfRangeException.
            /// </summary>
            private static PrintPageRangeType ConvertToPrintPageRange(PrintRange printRange)
            {
                switch (printRange)
                {
                    case PrintRange.AllPages:
                        return PrintPageRangeType.AllPages;
                    case PrintRange.SomePages:
                        return PrintPageRangeType.SomePages;
                    case PrintRange.Selection:
                        return PrintPageRangeType.Current;
                    case PrintRange.CurrentPage:
                        return PrintPageRangeType.CurrentPage;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// Copies the range, the from and to pages and the default paper size chosen in the
            /// dialog from the document's printer settings into the result.
            /// </summary>
            private static void GetResultFrom(PrintDialogResult printDialogResult, PrintDocument printDocument)
            {
                var printerSettings = printDocument.PrinterSettings;

                var printRange = printerSettings.PrintRange;
                printDialogResult.PageRangeType = ConvertToPrintPageRange(printRange);

                printDialogResult.FromPage = printerSettings.FromPage;
                printDialogResult.ToPage = printerSettings.ToPage;

                var paperSize = printerSettings.DefaultPageSettings.PaperSize;
                // PaperSize reports width and height in hundredths of an inch, and these numbers
                // are copied into the Size as they are.
                printDialogResult.PaperSize = new Size(paperSize.Width, paperSize.Height);
            }


            #endregion
        }

        #endregion

    }
}
