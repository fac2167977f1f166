/*
 * Keeps an ordered history of resources plus an index into it, and serves as a navigator whose
 * current resource may itself be a nested navigator. GoTo works out a target from the URI. Self
 * navigation builds a resource, inserts it right after the current entry, moves the index to it
 * and loads it. Tab and window targets go to the parent navigator, and the system target saves the
 * resource to a local file. Back, forward and reload go first to a nested navigator when it can
 * act, and otherwise move or reload this level. Every index change suspends the entry being left
 * and resumes the one entered.
 */
using Client.Windows.Common.DataProviders;
using Client.Wpf.Annotations;
using Client.Wpf.Navigator;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Client.Wpf.Properties;
using Client.Wpf.UserInteraction;
using Client.Windows.Common.Services;
using Client.Windows.Common.UriHelpers;
using MvvmCross.Platform;
using Client.REST.Exceptions;

namespace Client.Wpf.ViewModel
{
    public class NavigatorViewModel : INavigator, INotifyPropertyChanged
    {
        private readonly IDataProviderService _dataProviderService;
        private readonly INavigator _parentNavigator;
        private readonly IUserInteractionService _userInteractionService;
        private readonly ResourceFactory _resourceFactory;

        /// <summary>
        /// Starts at -1, meaning no current entry; CurrentResource then yields null through
        /// ElementAtOrDefault.
        /// </summary>
        private int _historyIndex;
        private bool _isNavigating;

        public NavigatorViewModel(INavigator parentNavigator, IUserInteractionService userInteractionService, ResourceFactory resourceFactory)
        {
            _dataProviderService = Mvx.GetSingleton<IDataProviderService>();

            _historyIndex = -1;

            _parentNavigator = parentNavigator;
            _userInteractionService = userInteractionService;
            _resourceFactory = resourceFactory;

            History = new ObservableCollection<IResource>();
        }

        public IList<IResource> History { get; private set; }
        public int HistoryIndex
        {
            get { return _historyIndex; }
            // Suspends the outgoing entry before the index moves and resumes the incoming one
            // afterwards, then raises change notifications for every property derived from the
            // index. Example: moving from 2 to 1 suspends History[2] and resumes History[1].
            set
            {
                if (CurrentResource != null && !CurrentResource.IsSuspend)
                {
                    CurrentResource.Suspend();
                }
                _historyIndex = value;
                if (CurrentResource != null && CurrentResource.IsSuspend)
                {
                    CurrentResource.Resume();
                }
                OnPropertyChanged();
                OnPropertyChanged("CurrentResource");
                OnPropertyChanged("CanGoBack");
                OnPropertyChanged("CanGoForward");
            }
        }
        public IResource CurrentResource
        {
            get { return History.ElementAtOrDefault(_historyIndex); }
        }
        public bool IsNavigating
        {
            get { return _isNavigating; }
            set
            {
                _isNavigating = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A target marker found in the URI overrides the target argument; an unrecognised marker
        /// leaves the argument as passed. A null uri skips extraction and keeps the argument.
        /// </summary>
        public async Task GoTo(Uri uri, NavigationTarget target = NavigationTarget.Self)
        {
            if (uri != null)
            {
                // ExtractTarget takes uri by reference, so later steps use whatever URI it leaves
                // behind.
                switch (UriHelper.ExtractTarget(ref uri))
                {
                    case "self":
                        target = NavigationTarget.Self;
                        break;
                    case "tab":
                        target = NavigationTarget.NewTab;
                        break;
                    case "window":
                        target = NavigationTarget.NewWindow;
                        break;
                    case "system":
                        target = NavigationTarget.System;
                        break;
                }
                UriHelper.ConvertFromOldUriFormatIfNeed(ref uri);
            }
            if (target == NavigationTarget.System)
            {
                // Export is allowed only when the resource info has an "exportable" property equal
                // to boolean true. A missing key or any other value shows the access-denied
                // message instead.
                var data = await _dataProviderService.GetProviderForResource(uri).GetResourceInfo(uri);
                if (!data.Properties.ContainsKey("exportable") || !data.Properties["exportable"].Equals(true))
                {
                    await _userInteractionService.ShowMessageAsync(Strings.DialogMessageCaption, Strings.ErrorMessageAccessDenied);
                }
                else
                {
                    try
                    {
                        var resources = await _dataProviderService.GetProviderForResource(uri).GetResourceStream(uri);
                        // A null path skips both writing the file and the prompt to open it.
                        var path = await _userInteractionService.SaveFileDialogAsync(Strings.DialogSaveFileCaption, Directory.GetCurrentDirectory());
                        if (path != null)
                        {
                            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                            {
                                resources.DataStream.CopyTo(fs);
                            }
                            var result = await _userInteractionService.Confirm(Strings.DialogConfirmCaption, Strings.DialogConfirmOpenFileBySystem);
                            if (result)
                            {
                                _userInteractionService.OpenFileInTheSystem(path);
                            }
                        }

                    }
                    catch (ClientRestBaseException)
                    {
                        // Only ClientRestBaseException from fetching the stream is turned into a
                        // message here. Errors from GetResourceInfo above are outside this try and
                        // propagate to the caller.
                        await _userInteractionService.ShowMessageAsync(Strings.DialogMessageCaption, Strings.ErrorMessageResourceLoadError);
                    }
                }
            }
            else
            {
                if (target == NavigationTarget.Self)
                {
                    // Captured before HistoryIndex changes, so it still refers to the entry being
                    // navigated away from.
                    var old = CurrentResource;
                    IsNavigating = true;
                    try
                    {
                        var resource = await _resourceFactory.GetResource(uri, this);
                        if (resource == null)
                        {
                            // An early return still reaches the finally block, which clears
                            // IsNavigating.
                            return;
                        }
                        // Resource_Closed removes both handlers when the resource closes.
                        resource.UriChanged += ResourceOnUriChanged;
                        resource.Closed += Resource_Closed;
                        // Example: history [A,B,C] at index 0 becomes [A,N,B,C] at index 1.
                        // Entries after the new one are kept.
                        History.Insert(_historyIndex + 1, resource);
                        HistoryIndex = History.IndexOf(resource);
                        // Cleared once the entry is in history and before Load runs. The finally
                        // block covers exceptions and the early return.
                        IsNavigating = false;
                        await resource.Load(false);
                        // Makes WPF re-query CanExecute on its commands, because the state behind
                        // CanGoBack and CanGoForward has changed.
                        CommandManager.InvalidateRequerySuggested();
                        if (old is INavigator)
                        {
                            // A nested navigator that was current drops its own forward entries
                            // through ForkHistory.
                            await ((INavigator)old).ForkHistory(uri);
                        }
                    }
                    finally
                    {
                        IsNavigating = false;
                    }
                }
                else
                {
                    await _parentNavigator.GoTo(uri, target);
                }
            }
        }

        public async Task GoBack()
        {
            // Captured first so the same resource is checked, cleared and stepped away from.
            var current = CurrentResource;
            var navigator = current as INavigator;
            if (CanGoBack)
            {
                if (navigator != null && navigator.CanGoBack)
                {
                    await navigator.GoBack();
                    // HistoryIndex does not change on this path, so the notifications are raised
                    // here.
                    OnPropertyChanged("CanGoBack");
                    OnPropertyChanged("CurrentResource");
                }
                else
                {
                    // The entry is cleared before the index moves, so it is suspended in its
                    // cleared state.
                    if (current != null)
                        current.Clear();
                    HistoryIndex--;
                }
            }
            await Task.Delay(0);
        }
        public async Task GoForward()
        {
            // Same order as GoBack: a nested navigator that can go forward is used before this
            // level's index moves.
            var navigator = CurrentResource as INavigator;
            if (CanGoForward)
            {
                if (navigator != null && navigator.CanGoForward)
                {
                    await navigator.GoForward();
                    OnPropertyChanged("CanGoForward");
                    OnPropertyChanged("CurrentResource");
                }
                else
                {
                    HistoryIndex++;
                }
            }
            await Task.Delay(0);
        }
        public async Task Reload()
        {
            // Without a nested navigator, the current resource is closed and then loaded again
            // with true.
            var navigator = CurrentResource as INavigator;
            if (navigator != null)
            {
                await navigator.Reload();
            }
            else
            {
                if (CurrentResource == null)
                    return;
                await CurrentResource.Close();
                await CurrentResource.Load(true);
            }
        }

        public bool CanGoBack
        {
            get
            {
                var navigator = CurrentResource as INavigator;
                if (navigator != null && navigator.CanGoBack)
                {
                    return true;
                }
                // With an index of 0 or -1 only a nested navigator can allow going back.
                return _historyIndex > 0;
            }
        }

        public bool CanGoForward
        {
            get
            {
                var navigator = CurrentResource as INavigator;
                if (navigator != null && navigator.CanGoForward)
                {
                    return true;
                }
                // An empty history at index -1 gives -1 < -1, which is false.
                return _historyIndex < History.Count - 1;
            }
        }

        /// <summary>
        /// The uri argument is not used; only the entries after the current index are removed.
        /// </summary>
        public async Task ForkHistory(Uri uri)
        {
            await ClearForwardHistory();
        }

        private async Task ClearForwardHistory()
        {
            // Walks from the end so removing an entry does not shift the indices still to be
            // visited.
            for (var index = History.Count - 1; index > _historyIndex; index--)
            {
                // Copies the loop variable so the lambda captures this iteration's value.
                var i = index;
                // Invoke<Task> runs the async lambda on the UI thread and returns its Task.
                // Awaiting it closes and removes one entry before the next starts.
                await Application.Current.Dispatcher.Invoke<Task>(async () =>
                {
                    await History[i].Close();
                    History.RemoveAt(i);
                });
            }
        }

        /// <summary>
        /// A URI change in the current resource can change what CurrentResource and the Can*
        /// properties report, so bindings are told to read them again.
        /// </summary>
        private void ResourceOnUriChanged(object sender, UriChangedEventArgs uriChangedEventArgs)
        {
            OnPropertyChanged("CurrentResource");
            OnPropertyChanged("CanGoBack");
            OnPropertyChanged("CanGoForward");
        }

        /// <summary>
        /// Only detaches the handlers; the closed resource stays in History.
        /// </summary>
        private void Resource_Closed(object sender, ResourceClosedEventArgs e)
        {
            var resource = (IResource)sender;
            resource.UriChanged -= ResourceOnUriChanged;
            resource.Closed -= Resource_Closed;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local first so an unsubscribe on another thread cannot
            // null it between the check and the call.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
