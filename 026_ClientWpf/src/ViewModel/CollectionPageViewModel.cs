/*
 * Shows the signed-in user's leases as one title-sorted group of item view models and keeps that
 * group in step with lease changes. Load holds _updateLock while it restarts the event monitor,
 * refills the static _catalogLease list when forced or empty, builds items backed by the static
 * _catalogItems cache, and starts cover and state loading in background tasks. Lease events from
 * the content service and changes to _catalogLease go to AddBunchOfLeases and RemoveBunchOfLeases,
 * which take the same lock and act only once IsLoaded is true. Login closes and reloads the page.
 * Logout disposes the items, clears both static caches, closes the page and navigates to the login
 * address.
 */
namespace Client.Wpf.ViewModel
{
	using System;
	using System.Collections;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.Diagnostics;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Timers;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Input;

	using DalraRex;

	using Client.Windows.Common;
	using Client.Windows.Common.ContentService;
	using Client.Windows.Common.Services;
	using Client.Wpf.Helpers;
	using Client.Wpf.Navigator;
	using Client.Wpf.Services;
	using Client.Wpf.View;

	using MvvmCross.Platform;
	using Microsoft.Win32;
	
	using Portable.Logger;
	using Client.Wpf.Properties;

	public class CollectionPageViewModel : PageBaseViewModel, IDisposable
	{
		/// <summary>
		/// Set to true while Load replaces the contents of _catalogLease, so that
		/// _catalogLease_CollectionChanged ignores those Clear and AddRange notifications instead
		/// of adding items that Load builds itself.
		/// </summary>
		private bool _updateCatalogList;

		/// <summary>
		/// Used as the CustomSort of the group's default view, so every Refresh orders items by
		/// Title using a culture-sensitive, case-sensitive comparison.
		/// </summary>
		public class ItemSorter : IComparer
		{
			/// <inheritdoc />
			public int Compare(object x, object y)
			{
				var i1 = (CollectionItemViewModel)x;
				var i2 = (CollectionItemViewModel)y;
				// When both arguments are the same item, the comparison returns 0 without reading
				// Title.
				if (i1 == i2)
				{
					return 0;
				}

				// string.Compare ranks a null Title before any string, so items without a title
				// sort first.
				return string.Compare(i1.Title, i2.Title);
			}
		}

		/// <summary>
		///     This regex is used to verify address, that user enters in address bar
		/// </summary>
		public static Regex UriRegex = new Regex(@"^lordarel://collection/*$");

		private IContentClientService _contentClientService;

		private IDataProviderService _dataProviderService;

		private readonly IAuthManagerService _authManagerService;
		/// <summary>
		/// The initial count of 1 lets Load, AddBunchOfLeases and RemoveBunchOfLeases run one at a
		/// time, even across awaits. The lock is not reentrant, so code that holds it must not
		/// await another of these methods.
		/// </summary>
		private readonly SemaphoreSlim _updateLock = new SemaphoreSlim(1);

		/// <summary>
		/// This cache is keyed by lease Id and is static, so every instance shares it and it
		/// survives Close. Entries are dropped only by lease removal and by logout, which means a
		/// reload reuses the existing descriptions.
		/// </summary>
		private static readonly ConcurrentDictionary<string, CatalogItemDescription> _catalogItems =
			new ConcurrentDictionary<string, CatalogItemDescription>();

		/// <summary>
		/// This static list holds the fetched leases for every instance. Each instance watches its
		/// CollectionChanged event, and the handler turns adds and removes into item changes.
		/// </summary>
		private static readonly ObservableCollection<Lease> _catalogLease = new ObservableCollection<Lease>();

		private ICommand _stopAllDownloadCommand;

		private ICommand _unbindAllCommand;

		private ICommand _goToLoginCommand;

		private CollectionPageView _collectionPageView;

		private bool _isEmptyCollection;

		/// <summary>
		/// Parameterless form, passing null services; without a content service no lease events
		/// are handled.
		/// </summary>
		public CollectionPageViewModel()
			: this(new Uri("http://google.com"), null, null, null, null, null)
		{
		}

		public CollectionPageViewModel(
			Uri uri,
			INavigator rootNavigator,
			IUserInteractionService userInteractionService,
			IContentClientService contentClientService,
			IDataProviderService dataProviderService,
			IAuthManagerService authManagerService)
			: base(uri, rootNavigator, userInteractionService)
		{
			_contentClientService = contentClientService;
			_dataProviderService = dataProviderService;
			_authManagerService = authManagerService;
			Groups = new ObservableCollection<CollectionGroup>();
			Title = Client.Wpf.Properties.Strings.PageCaptionCollection;
			IsLoaded = false;
			// Lease events are subscribed only when a content service exists. Because the
			// subscription is weak, the monitor does not keep this view model alive.
			if (_contentClientService != null)
			{
				WeakEventManager<IContentServiceEventMonitor, LeaseChangedEventArgs>
					.AddHandler(_contentClientService.EventMonitor, "LeaseAdded", EventMonitorOnLeaseAdded);
				WeakEventManager<IContentServiceEventMonitor, LeaseChangedEventArgs>
					.AddHandler(_contentClientService.EventMonitor, "LeaseRemoved", EventMonitorOnLeaseRemoved);
			}
			WeakEventManager<INotifyCollectionChanged, NotifyCollectionChangedEventArgs>
				.AddHandler(_catalogLease, "CollectionChanged", _catalogLease_CollectionChanged);

			// Parameters that are not strings are ignored. Strings that fail URI parsing are
			// dropped silently by the empty UriFormatException handler.
			GoToUrlCommand = new RelayCommand(
				o =>
				{
					try
					{
						if (o is string)
						{
							RootNavigator.GoTo(new Uri((string)o), NavigationTarget.Self);
						}
					}
					catch (UriFormatException)
					{
					}
				});

			_unbindAllCommand = new RelayCommand(UnbindAllCommandExecute);

			_stopAllDownloadCommand = new RelayCommand(async o =>
			{
				await _contentClientService.ProfileProvider.StopAllDownload();
			}, o => false);

			// Opens the OAuth2 authorization address in the same navigator. The logout handler
			// runs this command after it closes the page.
			_goToLoginCommand = new RelayCommand(
				o => rootNavigator.GoTo(
					new Uri(_contentClientService.OAuth2.GetAuthUri()),
					NavigationTarget.Self));

			// On power resume, OnSystemEventsOnPowerModeChanged resets the data provider and
			// restarts the event monitor.
			var environmentService = Mvx.Resolve<IEnvironmentService>();

			if (environmentService != null)
			{
				WeakEventManager<IEnvironmentService, PowerModeChangedEventArgs>.AddHandler(environmentService, "SystemPowerModeChanged", OnSystemEventsOnPowerModeChanged);
			}
		}

		/// <summary>
		/// Removes the three handlers added in the constructor. The login and logout handlers that
		/// Load adds are removed by Close instead.
		/// </summary>
		public void Dispose()
		{
			WeakEventManager<IContentServiceEventMonitor, LeaseChangedEventArgs>
				.RemoveHandler(_contentClientService.EventMonitor, "LeaseAdded", EventMonitorOnLeaseAdded);
			WeakEventManager<IContentServiceEventMonitor, LeaseChangedEventArgs>
				.RemoveHandler(_contentClientService.EventMonitor, "LeaseRemoved", EventMonitorOnLeaseRemoved);
			WeakEventManager<INotifyCollectionChanged, NotifyCollectionChangedEventArgs>
				.RemoveHandler(_catalogLease, "CollectionChanged", _catalogLease_CollectionChanged);
		}


		/// <summary>
		/// ResetCollection sets this to 1, and the next Load of any instance clears it back to 0 in
		/// one atomic step. Only one Load therefore sees a given reset.
		/// </summary>
		private static int _toForceUpdateCollection = 0;

		public ObservableCollection<CollectionGroup> Groups { get; private set; }

		public override bool IsUseless
		{
			get
			{
				return true;
			}
		}

		public bool IsEmptyCollection
		{
			get
			{
				return _isEmptyCollection;
			}

			set
			{
				SetProperty(ref _isEmptyCollection, value);
			}
		}

		public ICommand StopAllDownloadCommand
		{
			get
			{
				return _stopAllDownloadCommand;
			}
		}

		public ICommand UnbindAllCommand
		{
			get
			{
				return _unbindAllCommand;
			}
		}

		/// <summary>
		/// ToList takes a snapshot of the items so the groups can change while the unbinds run
		/// concurrently. Because the method is async void, a failing Unbind surfaces on the
		/// synchronization context rather than to the command.
		/// </summary>
		public async void UnbindAllCommandExecute(object parameter)
		{
			await Task.WhenAll(
				Groups.SelectMany(g => g.Items).ToList().Select(l => l.Unbind()));
		}

		public ICommand GoToLoginCommand
		{
			get
			{
				return _goToLoginCommand;
			}
		}

		public ICommand GoToUrlCommand { get; }

		public static void ResetCollection()
		{
			Interlocked.Exchange(ref _toForceUpdateCollection, 1);
		}

		public override async Task Load(bool refresh = false)
		{
			var sw = new Stopwatch();
			sw.Start();
			int itemsLoaded = 0;

			// The lock is taken before the try, so the finally releases it only after a successful
			// wait.
			await _updateLock.WaitAsync();
			// While IsLoaded is false, lease notifications from _catalogLease are ignored, and
			// IsEmptyCollection stays true until items are counted.
			IsLoaded = false;
			IsEmptyCollection = true;

			try
			{
				await RestartEventMonitor();

				Exception exceptionCatched = null;

				// When the user is not authorized, nothing is fetched and Groups is left as it
				// was. The collection view still becomes Content, and itemsLoaded stays 0, which
				// triggers the profile update below.
				if (_authManagerService.IsAuthorized)
				{
					Groups.Clear();

					try
					{
						// A flag value of 1 becomes 0 and returns 1, which forces a full reload
						// here. A value of 0 stays 0.
						var toForceCollectionLoad = Interlocked.CompareExchange(ref _toForceUpdateCollection, 0, 1);
						if (refresh || toForceCollectionLoad == 1)
						{
							if (_contentClientService.AuthorizationProvider.Profile != null)
							{
								await _contentClientService.ProfileProvider.ForceUpdate(
									_contentClientService.AuthorizationProvider.Profile.AccountId);
							}

							// The finally resets the flag even when Get throws, so later
							// notifications are not suppressed.
							_updateCatalogList = true;
							try
							{
								var leases = await _contentClientService.LeaseProvider.Get();
								_catalogLease.Clear();
								_catalogLease.AddRange(leases);
							}
							finally
							{
								_updateCatalogList = false;
							}

							try
							{
								// A failure here is only logged and does not turn the load into an
								// error page.
								await _contentClientService.AuthorizationProvider.UpdateSignedUserInfoAsync();
							}
							catch (Exception ex)
							{
								Log.Error("Load collection - update signed info fetch error {0}", ex.Message);
							}
						}
						else if (_catalogLease.Count == 0)
						{
							// Without a refresh, leases are fetched only when the shared list is
							// empty; otherwise the cached list is reused. IsLoaded is still false
							// here, so the AddRange notifications are ignored.
							var leases = await _contentClientService.LeaseProvider.Get();
							_catalogLease.AddRange(leases);
						}

						var leasesEnum = _catalogLease;
						// A null predicate turns every cached lease into an item. Each value marks
						// whether its description was newly added to _catalogItems.
						var collectionItems = CreateCollectionItems(leasesEnum, null);

						var collection = new ObservableRangeCollection<CollectionItemViewModel>();
						// The default view sorts with ItemSorter, so the case-insensitive OrderBy
						// below only sets the insertion order.
						var collectionItemsView = CollectionViewSource.GetDefaultView(collection);
						(collectionItemsView as ListCollectionView).CustomSort = new ItemSorter();

						foreach (var item in collectionItems
							.Select(v => v.Key)
							.OrderBy(k => k.Title, StringComparer.InvariantCultureIgnoreCase))
						{
							collection.Add(item);
						}

						Groups.Add(new CollectionGroup
						{
							Id = "group",
							Title = string.Empty,
							Items = collection,
							ItemsView = collectionItemsView
						});

						// This call is not awaited, so covers and states keep loading after Load
						// returns. Errors from the end phase are logged inside
						// LoadCollectionItemsAsync.
						LoadCollectionItemsAsync(collectionItems);
						itemsLoaded = collectionItems.Count;

						IsEmptyCollection = itemsLoaded == 0;

					}
					catch (Exception ex)
					{
						Log.Error("Collection fetch error {0}", ex.Message);
						exceptionCatched = ex;
					}
				}

				// Only errors from fetching or building items reach this branch. An exception from
				// RestartEventMonitor leaves Load after the lock is released.
				if (exceptionCatched != null)
				{
					Log.Error("Collection load error {0}", exceptionCatched.Message);
					Content = new ErrorPageView(Client.Wpf.Properties.Strings.ErrorMessageCollectionLoadError);
				}
				else
				{
					Content = new CollectionPageView() { DataContext = this };
					ToolBarContent = new CollectionToolbarView() { DataContext = this };
				}

				WeakEventManager<IAuthManagerService, AuthLoginEventArgs>.AddHandler(_authManagerService, "LoggedIn", AuthViewModelOnLoggedIn);
				WeakEventManager<IAuthManagerService, EventArgs>.AddHandler(_authManagerService, "LoggedOut", AuthViewModelOnLoggedOut);

				// Lease additions that were waiting on _updateLock see IsLoaded as true once the
				// finally releases the lock.
				IsLoaded = true;

				// When no items were shown, a profile update is requested. Its failure is only
				// logged.
				if (itemsLoaded == 0)
				{
					try
					{
						if (_contentClientService.AuthorizationProvider.Profile != null)
						{
							await _contentClientService.ProfileProvider.ForceUpdate(
								_contentClientService.AuthorizationProvider.Profile.AccountId);
						}
					}
					catch (Exception ex)
					{
						Log.Error("Update trigger failure {0}", ex.Message);
					}
				}
			}
			finally
			{
				_updateLock.Release();
			}
		}

		/// <summary>
		/// The monitor is always stopped first and restarted only when an account is set. The
		/// method has no awaits, so it completes synchronously.
		/// </summary>
		private async Task RestartEventMonitor()
		{
			_contentClientService.EventMonitor.Stop();

			if (_contentClientService.CurrentAccount.Account == null)
			{
				Log.Info("Cant restart event monitor: Account is not set");
				return;
			}

			_contentClientService.EventMonitor.Start(_contentClientService.CurrentAccount.Account.Id);
		}

		/// <summary>
		/// Moves the current content into PresentationContent and blanks Content. ClosePresentation
		/// reverses this swap.
		/// </summary>
		public override async Task LoadPresentation()
		{
			var prev = Content;
			PresentationContent = prev;
			Content = string.Empty;

			await Task.Delay(0);
		}

		public override async Task ClosePresentation()
		{
			var prev = PresentationContent;
			Content = prev;
			PresentationContent = null;
			await Task.Delay(0);
		}

		/// <summary>
		/// Leaves both static caches untouched, so the next Load reuses _catalogLease unless a
		/// refresh is forced.
		/// </summary>
		public override async Task Close()
		{
			WeakEventManager<IAuthManagerService, AuthLoginEventArgs>.RemoveHandler(_authManagerService, "LoggedIn", AuthViewModelOnLoggedIn);
			WeakEventManager<IAuthManagerService, EventArgs>.RemoveHandler(_authManagerService, "LoggedOut", AuthViewModelOnLoggedOut);
			Content = null;
			PresentationContent = null;
			IsLoaded = false;
			OnClosed(new ResourceClosedEventArgs(this));
			await Task.Delay(0);
		}

		/// <summary>
		/// Every lease that passes the predicate gets a new item view model. Duplicate lease Ids
		/// give separate view models that share one description, and only the first of them is
		/// marked as new.
		/// </summary>
		private Dictionary<CollectionItemViewModel, bool> CreateCollectionItems(ICollection<Lease> leases, Predicate<Lease> appendPredicate)
		{
			var result = new Dictionary<CollectionItemViewModel, bool>(leases.Count);
			foreach (var l in leases)
			{
				if (appendPredicate == null || appendPredicate(l))
				{
					bool isNewElement;
					var viewModel = CreateCollectionItem(l, out isNewElement);
					result.Add(viewModel, isNewElement);
				}
			}
			return result;
		}

		private void AuthViewModelOnLoggedIn(object sender, AuthLoginEventArgs eventArgs)
		{
			// The async lambda becomes an async void Action, so Invoke returns at the lambda's
			// first incomplete await. Close and then Load finish later on the dispatcher.
			Application.Current.Dispatcher.Invoke(async () =>
			{
				await Close();

				await Load(false);
			});
		}

		private void AuthViewModelOnLoggedOut(object sender, EventArgs e)
		{
			// The nested finally blocks make sure that the caches are cleared, the page is closed
			// and login navigation is attempted even if disposing an item throws.
			Application.Current.Dispatcher.Invoke(async () =>
			{
				try
				{
					var group1 = Groups.FirstOrDefault();
					try
					{
						if (group1 != null)
						{
							foreach (CollectionItemViewModel item in group1.Items)
							{
								item.Dispose();
							}
							group1.Items.Clear();
						}
					}
					finally
					{
						_catalogLease.Clear();
						_catalogItems.Clear();
					}
				}
				finally
				{
					try
				{
					await Close();
				}
				finally
				{
					if (GoToLoginCommand.CanExecute(null))
					{
						GoToLoginCommand.Execute(null);
					}
				}
				}
				
			});
		}

		private Task LoadCollectionItemsAsync(Dictionary<CollectionItemViewModel, bool> collectionItems)
		{
			// Covers are loaded only for items whose description was just created. Exceptions in
			// this phase are not caught here and end up in the returned task, which callers
			// ignore.
			Action loadStart = () =>
			{
				Parallel.ForEach(collectionItems.Where(k => k.Value), (pair) =>
				{
					pair.Key.LeaseObject.LoadCover(pair.Key.CatalogItemDescription);
				});
			};

			Action loadEnd = () =>
			{
				try
				{
					Parallel.ForEach(collectionItems.Where(k => k.Value), (pair) =>
					{
						pair.Key.LeaseObject.LoadEnd(pair.Key.CatalogItemDescription);
					});
					// This runs after LoadEnd has finished for the new items. It updates the state
					// of every item, including those whose description came from the cache.
					Parallel.ForEach(collectionItems, (pair) =>
					{
						pair.Key.CatalogItemDescription.UpdateState();
					});
				}
				catch (AggregateException ex)
				{
					// Parallel.ForEach wraps body exceptions in an AggregateException, so
					// flattening it and taking the base exception logs the innermost failure.
					var exception = ex.Flatten().GetBaseException();
					Log.Error($"LoadCollectionItemsAsync exception {exception.Message} {exception.StackTrace}");
				}
				catch (Exception ex)
				{
					Log.Error($"LoadCollectionItemsAsync exception {ex.Message} {ex.StackTrace}");
				}
			};

			var loadEndTask = Task.Factory.StartNew(loadEnd, TaskCreationOptions.LongRunning | TaskCreationOptions.AttachedToParent);
			var loadStartTask = Task.Factory.StartNew(loadStart, TaskCreationOptions.LongRunning | TaskCreationOptions.AttachedToParent);
			return Task.WhenAll(loadEndTask, loadStartTask);
		}

		private CollectionItemViewModel CreateCollectionItem(Lease l, out bool isNewElement)
		{
			var viewModel = new CollectionItemViewModel(
				new Uri(string.Format("lordarel://collection/leases/{0}", l.Id)),
				RootNavigator,
				UserInteractionService, CollectionItemViewTarget.LeaseInfo);

			var leaseId = l.Id;
			var added = false;
			// The factory runs only when the Id is missing, and only then is added set. For
			// example, on the first Load a lease with Id 7 creates a description, loads its static
			// values and reports it as new. A later Load reuses that description, reports false
			// and does not reload the cover.
			var catalogItem = _catalogItems.GetOrAdd(leaseId, s =>
			{
				added = true;
				return new CatalogItemDescription(l, ContentItemStateEnum.NotDownloadedLocked);
			});
			isNewElement = added;
			if (added)
			{
				l.LoadStaticValues(catalogItem);
			}

			viewModel.SetCatalogItemDescription(catalogItem);

			return viewModel;
		}

		private async void EventMonitorOnLeaseAdded(object sender, LeaseChangedEventArgs leaseChangedEventArgs)
		{
			// Marshals the lease batch to the UI thread, where Groups and its view are updated.
			Application.Current.Dispatcher.Invoke(async () => await AddBunchOfLeases(leaseChangedEventArgs.Leases));
		}

		private async Task AddBunchOfLeases(Lease[] leases)
		{
			await _updateLock.WaitAsync();
			try
			{
				if (!IsLoaded)
				{
					// page not loaded 
					return;
				}

				var group = Groups.FirstOrDefault();
				if (group == null)
				{
					// The exception is thrown inside the try, so the finally still releases the
					// lock.
					throw new InvalidOperationException("Класс должен содержать группы");
				}

				using (new MeasureRegion($"lease added create item"))
				{
					var items = @group.Items;
					// Leases whose Id is already shown are skipped. For example, if the shown Ids
					// are {1,2} and the event carries {2,3}, only an item for 3 is created.
					var collectionItems = CreateCollectionItems(leases, l => items.All(i => i.CatalogItemDescription.Id != l.Id));

					var toAdd = collectionItems
						.Select(k => k.Key)
						.OrderBy(k => k.Title);

					if (toAdd.Any())
					{
						items.AddRange(toAdd);
						// Refresh reapplies the ItemSorter ordering to the view after the appended
						// items.
						@group.ItemsView.Refresh();
					}

					IsEmptyCollection = items.Count == 0;
					LoadCollectionItemsAsync(collectionItems);
				}
			}
			finally
			{
				_updateLock.Release();
			}
		}

		private async void RemoveBunchOfLeases(Lease[] leases)
		{
			await _updateLock.WaitAsync();
			try
			{
				if (IsLoaded)
				{
					var group = Groups.FirstOrDefault();
					var items = group?.Items;
					try
					{
						// Cache entries are removed even when no group exists; only the removal of
						// items needs the group.
						foreach (var lease in leases)
						{
							CatalogItemDescription removed;
							_catalogItems.TryRemove(lease.Id, out removed);
							// Removing from _catalogLease raises CollectionChanged. With IsLoaded
							// true, that queues another RemoveBunchOfLeases call for the same
							// lease, which waits for the lock and then finds nothing left to
							// remove.
							_catalogLease.Remove(lease);
							if (items == null)
							{
								continue;
							}

							foreach (var item in items
								.Where(i => i.CatalogItemDescription.Id == lease.Id)
								.ToList())
							{
								items.Remove(item);
							}
						}
					}
					finally
					{
						group?.ItemsView.Refresh();
					}
					
				}
			}
			finally
			{
				_updateLock.Release();
			}
		}

		private async void EventMonitorOnLeaseRemoved(object sender, LeaseChangedEventArgs leaseChangedEventArgs)
		{
			// This call is not marshalled to the dispatcher, so it runs on whichever thread raises
			// the event.
			RemoveBunchOfLeases(leaseChangedEventArgs.Leases);
		}

		private void _catalogLease_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			// Every instance receives changes to the shared list. A change is acted on only after
			// Load has finished and outside Load's own replacement of the list.
			if (!IsLoaded || _updateCatalogList)
			{
				return;
			}

			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
					AddBunchOfLeases(args.NewItems.Cast<Lease>().ToArray());
					break;
				case NotifyCollectionChangedAction.Remove:
					RemoveBunchOfLeases(args.OldItems.Cast<Lease>().ToArray());
					break;
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Move:
				// Reset, which Clear raises, is ignored, so clearing the shared list does not
				// remove shown items. Logout disposes and clears them itself.
				case NotifyCollectionChangedAction.Reset:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private async void OnSystemEventsOnPowerModeChanged(object s, PowerModeChangedEventArgs e)
		{
			// Only a resume triggers work: the data provider state is reset and the event monitor
			// is restarted for the current account.
			if (e.Mode == PowerModes.Resume)
			{
				await _dataProviderService.ObbetroDataProvider.ResetState();
				await this.RestartEventMonitor();
			}
		}
	}
}
