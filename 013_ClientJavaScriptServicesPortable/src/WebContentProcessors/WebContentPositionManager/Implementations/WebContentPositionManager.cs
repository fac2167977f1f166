/*
 * Splits a fixed list of web documents into columnized pages in a background pass, using an
 * off-screen browser and a JavaScript columnizer, and maps between global page numbers and pages
 * within each document. StartWithAsync builds the columnizer bridge, registers its JavaScript
 * object and launches a nested processor. That processor loads each URI in order, waits for its
 * page count, works out the pages of queued items for that document, and reports progress. Each
 * progress report fills one slot of a shared per-document array under a lock, and the lookup
 * methods read that array while counting continues. Public events are posted to the
 * synchronization context given in the parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager.Events;
using Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager.Models;
using Client.JavaScriptServices.Portable.WebJsContentBridges;
using Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Events;
using Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Interfaces;
using MvvmCross.Platform;

namespace Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager.Implementations
{
	internal class WebContentPositionManager : IWebContentPositionManager
	{
		private readonly IWebColumnizerJsLoader _fileLoader;
		private readonly IWebJsBridgesFactory _webJsBridgesFactory;
		private readonly bool _autoDisposeBrowser;
		private readonly SynchronizationContext _synchronizationContext;
		/// <summary>
		/// Documents in reading order; the document at index i has document number i + 1 everywhere
		/// else in this class.
		/// </summary>
		private readonly Uri[] _uries;

		private WebCountingPagesProcessor _webCountingPagesProcessor;
		/// <summary>
		/// One slot per URI, filled by the progress handler. Slots not reached yet hold the default
		/// value: a null Uri and a PageCount of 0.
		/// </summary>
		private UriPageDescription[] _list;
		/// <summary>
		/// Running total of pages counted so far. It is volatile so PagesCount can read it without
		/// taking _listLocker.
		/// </summary>
		private volatile int _pagesCount;
		private readonly object _listLocker;

		/// <summary>
		/// Number is 1-based, and TotalPagesCount includes this document, so the pages before it
		/// are TotalPagesCount - PageCount.
		/// </summary>
		private struct UriPageDescription
		{
			public readonly Uri Uri;
			public readonly int PageCount;
			public readonly int Number;
			public readonly int TotalPagesCount;

			public UriPageDescription(Uri uri, int uriNumber, int pageCount, int totalPagesCount)
			{
				Number = uriNumber;
				Uri = uri;
				PageCount = pageCount;
				TotalPagesCount = totalPagesCount;
			}
		}

		public WebContentPositionManager(WebContentPositionManagerParameters parameters,
			IWebColumnizerJsLoader fileLoader,
			IWebJsBridgesFactory webJsBridgesFactory)
		{
			_fileLoader = fileLoader;
			_webJsBridgesFactory = webJsBridgesFactory;
			_autoDisposeBrowser = parameters.AutoDisposeBrowser;
			_synchronizationContext = parameters.SynchronizationContext;
			_uries = parameters.Uries;

			_listLocker = new object();
			_pagesCount = 0;
		}

		public event EventHandler Starting;
		public event EventHandler<WebContentPositionManagerProgressEventArgs> Progress;
		public event EventHandler<WebContentPositionManagerFinishedsEventArgs> Finished;
		public event EventHandler<WebContentPositionManagerErrorEventArgs> Error;

		public int PagesCount => _pagesCount;

		public async Task StartWithAsync(int columnsCount, int fontSize, IWebOffScreenBrowser offScreenBrowser, IEnumerable<WebContentPositionCalculatingItem> calculatingItems)
		{
			if (offScreenBrowser == null)
				throw new ArgumentNullException(nameof(offScreenBrowser));
			if (columnsCount <= 0)
				throw new ArgumentOutOfRangeException(nameof(columnsCount));
			// One processor per instance; RestartWithAsync clears this field before calling back
			// in here.
			if (_webCountingPagesProcessor != null)
				throw new InvalidOperationException("WebContentPositionManager already started");

			lock (_listLocker)
			{
				_pagesCount = 0;
				// The slots are cleared under the lock, so lookups find no pages until the new
				// pass reports progress.
				_list = new UriPageDescription[_uries.Length];
			}

			// Posted rather than invoked, so Starting runs on the given context, possibly after
			// this method has moved on.
			_synchronizationContext.Post(state => OnStarting(), null);

			var iPbJsColumnizer = Mvx.Create<IWebJsObjectColumnizer>();
			var web = _webJsBridgesFactory.CreateColumnizer(offScreenBrowser, _fileLoader, iPbJsColumnizer);
			// Registration finishes before the counting pass is created, so the JavaScript object
			// exists before the first page load.
			await offScreenBrowser.RegisterJsObjectAsync(web.JsObjectName, iPbJsColumnizer);

			// Handlers are attached before Start is scheduled, so no event from the pass can be
			// raised before they are in place.
			_webCountingPagesProcessor = new WebCountingPagesProcessor(_uries, columnsCount, fontSize, web, offScreenBrowser, _autoDisposeBrowser, calculatingItems);
			_webCountingPagesProcessor.Error += _webCountingPagesProcessor_Error;
			_webCountingPagesProcessor.Progress += _webCountingPagesProcessor_Progress;
			_webCountingPagesProcessor.Finished += _webCountingPagesProcessor_Finished;

			// Not awaited: the method returns once the pass is scheduled, and results arrive only
			// through the events.
			Task.Factory.StartNew(_webCountingPagesProcessor.Start, TaskCreationOptions.LongRunning | TaskCreationOptions.AttachedToParent);
		}

		/// <summary>
		/// Cancels the running pass and waits at most WaitForFinishedMsec for it to end. It then
		/// disposes the pass, which also disposes its browser when auto-dispose is set, and starts
		/// afresh with the new settings.
		/// </summary>
		public async Task RestartWithAsync(int columnsCount, int fontSize, IWebOffScreenBrowser offScreenBrowser, IEnumerable<WebContentPositionCalculatingItem> calculatingItems)
		{
			if (_webCountingPagesProcessor != null)
			{
				await _webCountingPagesProcessor.CancelAsync(true);
				_webCountingPagesProcessor.Dispose();
				_webCountingPagesProcessor = null;
			}
			await StartWithAsync(columnsCount, fontSize, offScreenBrowser, calculatingItems);
		}

		public WebContentPageInfo GetPageInfo(int globalPageNumber)
		{
			return GetWebContentPageInfo(globalPageNumber);
		}

		public WebContentPageInfo GetPageInfo(Uri pageUri, int subPageNumber)
		{
			return GetWebContentPageInfo(pageUri, subPageNumber);
		}

		/// <summary>
		/// True only for pages 1 through the total counted so far, so pages in documents not yet
		/// counted report false.
		/// </summary>
		public bool ContainsPage(int globalPageNumber)
		{
			lock (_listLocker)
			{
				if (_list == null)
					return false;
				if (_pagesCount <= 0)
					return false;
				if (globalPageNumber < 1)
					return false;

				return globalPageNumber <= _pagesCount;
			}
		}

		/// <summary>
		/// When the document's slot is already filled, the item is calculated now on the browser.
		/// For example, a slot with TotalPagesCount 12 and PageCount 5 gives 7 pages before the
		/// document. The item is also stored in the processor's item set either way.
		/// </summary>
		public async Task<WebContentPositionCalculatedItem> AddAndCalculateItemAsync(WebContentPositionCalculatingItem calculatingItem, CancellationToken cancellationToken)
		{
			if (_webCountingPagesProcessor == null)
			{
				throw new InvalidOperationException("WebContentPositionManager not started");
			}

			int? pagesBefore = null;
			var index = calculatingItem.UriNumber - 1;
			lock (_listLocker)
			{
				// A slot with a null Uri has not been reported by the progress handler yet.
				if (_list != null && index <= _list.Length - 1 && _list[index].Uri != null)
				{
					var d = _list[index];
					pagesBefore = (d.TotalPagesCount - d.PageCount);
				}
			}

			if (pagesBefore != null)
			{
				var previousPageCount = pagesBefore.Value;
				return await _webCountingPagesProcessor.AddAndCalculateItemAsync(previousPageCount, calculatingItem, cancellationToken);
			}
			else
			{
				// When this document has not been counted yet, the item is only queued. The background
				// pass works out its page when it reaches that document, and null is returned
				// here.
				_webCountingPagesProcessor.AddCalculatingItem(calculatingItem);
				return null;
			}
		}

		/// <summary>
		/// An item with the same Id as an existing one replaces it. Items are resolved when the
		/// background pass reaches their document.
		/// </summary>
		public void AddCalculatingItems(IEnumerable<WebContentPositionCalculatingItem> calculatingItems)
		{
			if (_webCountingPagesProcessor == null)
			{
				throw new InvalidOperationException("WebContentPositionManager not started");
			}

			_webCountingPagesProcessor.AddCalculatingItems(calculatingItems);
		}

		public void RemoveCalculatingItem(string itemId)
		{
			_webCountingPagesProcessor.RemoveCalculatingItem(itemId);
		}

		/// <summary>
		/// Walks the slots and keeps the first global page of each document. With counts 3 and 5,
		/// the ranges are 1..3 and 4..8, so page 6 maps to the second document, sub-page 6 - 4 + 1
		/// = 3. An unfilled slot has PageCount 0 and so matches no page, and pages past the counted
		/// total give null.
		/// </summary>
		private WebContentPageInfo GetWebContentPageInfo(int globalPageNumber)
		{
			lock (_listLocker)
			{
				if (_list == null)
					return null;
				if (globalPageNumber < 1)
					return null;

				var position = 1;
				foreach (var d in _list)
				{
					var endPosition = (position + d.PageCount - 1);
					if (position <= globalPageNumber && globalPageNumber <= endPosition)
					{
						var subPageNumber = globalPageNumber - position + 1;
						return new WebContentPageInfo(d.Uri, d.Number, subPageNumber, globalPageNumber);
					}
					position += d.PageCount;
				}
			}
			return null;
		}

		/// <summary>
		/// position holds the pages of the documents before the match. With counts 3 and 5,
		/// sub-page 2 of the second document gives global page 3 + 2 = 5. Null when the URI has no
		/// filled slot or the sub-page is past the document's count.
		/// </summary>
		private WebContentPageInfo GetWebContentPageInfo(Uri uri, int subPageNumber)
		{
			lock (_listLocker)
			{
				if (_list == null)
					return null;

				var position = 0;
				foreach (var d in _list)
				{
					if (d.Uri == uri)
					{
						if (subPageNumber > d.PageCount)
							return null;

						var endPosition = (position + subPageNumber);
						return new WebContentPageInfo(d.Uri, d.Number, subPageNumber, endPosition);
					}
					position += d.PageCount;
				}
			}
			return null;
		}

		/// <summary>
		/// Runs on the background pass's thread. The slot is written before the event is posted, so
		/// Progress handlers already see the new document through the lookup methods. UriIndex is
		/// 0-based and is stored as the 1-based Number.
		/// </summary>
		private void _webCountingPagesProcessor_Progress(object sender, WebCountingPagesProcessor.WebCountingPagesProgressEventArgs e)
		{
			var uriPageDesk = new UriPageDescription(e.Uri, e.UriIndex + 1, e.PagesCount, e.TotalPagesCount);
			lock (_listLocker)
			{
				_pagesCount = e.TotalPagesCount;
				_list[e.UriIndex] = uriPageDesk;
			}

			_synchronizationContext.Post(state => OnProgress(new WebContentPositionManagerProgressEventArgs(e.Uri, e.UriIndex + 1, e.PagesCount, e.TotalPagesCount, e.CalculatedItems)), null);
		}

		private void _webCountingPagesProcessor_Finished(object sender, WebCountingPagesProcessor.WebCountingPagesFinishedEventArgs e)
		{
			// Only the total page count is passed on to the public Finished event.
			_synchronizationContext.Post(state => OnFinished(new WebContentPositionManagerFinishedsEventArgs(e.TotalPages)), null);
		}

		private void _webCountingPagesProcessor_Error(object sender, WebCountingPagesProcessor.WebCountingPagesErrorEventArgs e)
		{
			// Exceptions from the pass reach subscribers only through this posted event, not
			// through StartWithAsync.
			_synchronizationContext.Post(state => OnError(new WebContentPositionManagerErrorEventArgs(e.Exception)), null);
		}

		protected virtual void OnStarting()
		{
			Starting?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnProgress(WebContentPositionManagerProgressEventArgs e)
		{
			Progress?.Invoke(this, e);
		}

		protected virtual void OnFinished(WebContentPositionManagerFinishedsEventArgs e)
		{
			Finished?.Invoke(this, e);
		}

		protected virtual void OnError(WebContentPositionManagerErrorEventArgs e)
		{
			Error?.Invoke(this, e);
		}

		private sealed class WebCountingPagesProcessor : IDisposable
		{
			/// <summary>
			/// Used both as the longest wait for the pass to end on cancel and as the timeout for a
			/// columnizer page count.
			/// </summary>
			private const int WaitForFinishedMsec = 5000;

			public class WebCountingPagesErrorEventArgs : EventArgs
			{
				public WebCountingPagesErrorEventArgs(Exception exception)
				{
					Exception = exception;
				}

				public Exception Exception { get; }
			}

			public class WebCountingPagesProgressEventArgs : EventArgs
			{
				public Uri Uri { get; }
				public int PagesCount { get; }
				public int UriIndex { get; }
				public int TotalPagesCount { get; }
				public WebContentPositionCalculatedItem[] CalculatedItems { get; }

				public WebCountingPagesProgressEventArgs(Uri uri, int pagesCount, int uriIndex, int totalPagesCount, WebContentPositionCalculatedItem[] calculatedItems)
				{
					Uri = uri;
					PagesCount = pagesCount;
					UriIndex = uriIndex;
					TotalPagesCount = totalPagesCount;
					CalculatedItems = calculatedItems;
				}
			}

			public class WebCountingPagesFinishedEventArgs : EventArgs
			{
				public WebCountingPagesFinishedEventArgs(int totalPages, IReadOnlyDictionary<Uri, int> counts, WebContentPositionCalculatedItem[] calculatedItems)
				{
					TotalPages = totalPages;
					Counts = counts;
					CalculatedItems = calculatedItems;
				}

				public int TotalPages { get; }
				public IReadOnlyDictionary<Uri, int> Counts { get; }

				public WebContentPositionCalculatedItem[] CalculatedItems { get; }
			}

			private readonly IWebOffScreenBrowser _offScreenBrowser;
			private readonly bool _autoDisposeBrowser;
			private readonly IWebContentColumnizer _webContentColumnizer;
			private readonly int _columnsCount;
			private readonly int _fontSize;
			private readonly Uri[] _contentUries;
			private readonly CancellationTokenSource _cancellationSource;
			private readonly TaskCompletionSource<bool> _finishedTask;
			/// <summary>
			/// The browser holds one page at a time, so the background pass and on-demand item
			/// calculations take turns through this semaphore.
			/// </summary>
			private readonly SemaphoreSlim _browserLock = new SemaphoreSlim(1, 1);

			/// <summary>
			/// Keyed by Item.Id, and locked on itself by every reader and writer.
			/// </summary>
			private readonly Dictionary<string, WebContentPositionCalculatingItem> _calculatingItems;

			public WebCountingPagesProcessor(
				Uri[] contentUries,
				int columnsCount,
				int fontSize,
				IWebContentColumnizer webContentColumnizer,
				IWebOffScreenBrowser offScreenBrowser,
				bool autoDisposeBrowser,
				IEnumerable<WebContentPositionCalculatingItem> calculatingItems)
			{
				_offScreenBrowser = offScreenBrowser;
				_autoDisposeBrowser = autoDisposeBrowser;
				_webContentColumnizer = webContentColumnizer;
				_columnsCount = columnsCount;
				_fontSize = fontSize;
				_contentUries = contentUries;
				_cancellationSource = new CancellationTokenSource();
				_finishedTask = new TaskCompletionSource<bool>();

				_calculatingItems = new Dictionary<string, WebContentPositionCalculatingItem>();
				if (calculatingItems != null)
				{
					foreach (var calculatingItem in calculatingItems)
					{
						// Dictionary.Add throws if two initial items share an Id.
						_calculatingItems.Add(calculatingItem.Item.Id, calculatingItem);
					}
				}
			}

			public event EventHandler<WebCountingPagesProgressEventArgs> Progress;
			public event EventHandler<WebCountingPagesFinishedEventArgs> Finished;
			public event EventHandler<WebCountingPagesErrorEventArgs> Error;

			/// <summary>
			/// Returns a copy taken under the lock, so callers can enumerate it while items change.
			/// </summary>
			public IEnumerable<WebContentPositionCalculatingItem> GetCalculatingItems()
			{
				lock (_calculatingItems)
				{
					return _calculatingItems.Select(i => i.Value).ToList();
				}
			}

			public async Task<WebContentPositionCalculatedItem> AddAndCalculateItemAsync(int previousPageCount, WebContentPositionCalculatingItem calculatingItem, CancellationToken cancellationToken)
			{
				AddCalculatingItem(calculatingItem);

				return await CalculateItemAsync(previousPageCount, calculatingItem, cancellationToken);
			}

			public void Dispose()
			{
				if (_autoDisposeBrowser)
				{
					_offScreenBrowser.Dispose();
				}
			}

			/// <summary>
			/// Reloads and re-columnizes the item's document, then asks the columnizer for the page
			/// of the selection and adds the pages before the document. With 7 pages before and a
			/// result of 2, the item is on page 9. It waits on the browser semaphore, so it runs
			/// between documents of the background pass.
			/// </summary>
			private async Task<WebContentPositionCalculatedItem> CalculateItemAsync(int previousPageCount, WebContentPositionCalculatingItem calculatingItem, CancellationToken cancellationToken)
			{
				var uri = _contentUries[calculatingItem.UriNumber - 1];
				await _browserLock.WaitAsync(cancellationToken);
				try
				{
					var pagesCount = await LoadAndColumnizeAsync(uri, cancellationToken);
					cancellationToken.ThrowIfCancellationRequested();

					var itemsCount = await _webContentColumnizer.ExecuteGoToUserSelection(calculatingItem.ItemStartIndex, calculatingItem.ItemLength, false);
					cancellationToken.ThrowIfCancellationRequested();

					return new WebContentPositionCalculatedItem(previousPageCount + itemsCount, calculatingItem.Item);
				}
				finally
				{
					_browserLock.Release();
				}
			}

			/// <summary>
			/// Insert or replace by Id, so re-adding an item updates it and never throws.
			/// </summary>
			public void AddCalculatingItem(WebContentPositionCalculatingItem calculatingItem)
			{
				lock (_calculatingItems)
				{
					var id = calculatingItem.Item.Id;
					if (_calculatingItems.ContainsKey(id))
						_calculatingItems[id] = calculatingItem;
					else
						_calculatingItems.Add(id, calculatingItem);
				}
			}

			public void AddCalculatingItems(IEnumerable<WebContentPositionCalculatingItem> calculatingItems)
			{
				lock (_calculatingItems)
				{
					foreach (var calculatingItem in calculatingItems)
					{
						var id = calculatingItem.Item.Id;
						if (_calculatingItems.ContainsKey(id))
							_calculatingItems[id] = calculatingItem;
						else
							_calculatingItems.Add(id, calculatingItem);
					}
				}
			}

			public void RemoveCalculatingItem(string itemId)
			{
				lock (_calculatingItems)
				{
					_calculatingItems.Remove(itemId);
				}
			}

			public void Start()
			{
				ExecuteInternal();
			}

			/// <summary>
			/// Signals cancellation. With waitForFinished set, it returns when the pass completes
			/// or after WaitForFinishedMsec, whichever comes first.
			/// </summary>
			public async Task CancelAsync(bool waitForFinished)
			{
				_cancellationSource.Cancel();
				if (waitForFinished)
					await Task.WhenAny(_finishedTask.Task, Task.Delay(WaitForFinishedMsec));
			}

			/// <summary>
			/// Counts the documents in order and keeps a running total. For each document it
			/// resolves the items tied to it, then raises Progress after releasing the browser.
			/// Cancellation ends the pass quietly, and other exceptions raise Error unless
			/// cancellation was requested. The finally block completes _finishedTask so a waiting
			/// CancelAsync can return.
			/// </summary>
			private async void ExecuteInternal()
			{
				var cancelationToken = _cancellationSource.Token;
				try
				{
					var totalCount = 0;
					var counts = new Dictionary<Uri, int>();
					var calculatedItemsList = new List<WebContentPositionCalculatedItem>();
					for (var index = 0; index < _contentUries.Length; index++)
					{
						var uriNumber = index + 1;
						var uri = _contentUries[index];

						cancelationToken.ThrowIfCancellationRequested();

						int pagesCount;
#pragma warning disable 168
						List<WebContentPositionCalculatedItem> pagesCounting = new List<WebContentPositionCalculatedItem>();
#pragma warning restore 168
						await _browserLock.WaitAsync(cancelationToken);
						try
						{
							pagesCount = await LoadAndColumnizeAsync(uri, cancelationToken);

							cancelationToken.ThrowIfCancellationRequested();

							// LoadAndColumnizeAsync returns -1 when no page count arrives within
							// WaitForFinishedMsec.
							if (pagesCount < 0)
								throw new TimeoutException("Columnizer did not report a page count in time");

							WebContentPositionCalculatingItem[] array;
							lock (_calculatingItems)
							{
								// A snapshot taken under the lock, so items added or removed
								// meanwhile do not affect this document's pass.
								array = _calculatingItems.Where(s => s.Value.UriNumber == uriNumber).Select(s => s.Value).ToArray();
							}

							if (array.Length > 0)
							{

								// totalCount here still excludes this document, because its count
								// is only added after the browser is released, so it is the number
								// of pages before the document.
								var itemPagesCounting = await CalculateItemsAsync(totalCount, array);
								pagesCounting.AddRange(itemPagesCounting);
								calculatedItemsList.AddRange(pagesCounting);
							}
						}
						finally
						{
							_browserLock.Release();
						}

						// With page counts 3 then 5, the Progress totals are 3 and then 8.
						totalCount += pagesCount;
						counts.Add(uri, pagesCount);
						OnProgress(new WebCountingPagesProgressEventArgs(uri, pagesCount, index, totalCount, pagesCounting?.ToArray()));
					}
					OnFinished(new WebCountingPagesFinishedEventArgs(totalCount, counts, calculatedItemsList.ToArray()));
				}
				catch (OperationCanceledException)
				{
				}
				catch (Exception ex)
				{
					if (!_cancellationSource.IsCancellationRequested)
						OnError(new WebCountingPagesErrorEventArgs(ex));
				}
				finally
				{
					_finishedTask?.SetResult(true);
				}
			}

			/// <summary>
			/// Assumes the document is already loaded and columnized. An item with a negative start
			/// index is placed on the document's first page. With 8 pages before and a columnizer
			/// result of 2, the item lands on page 10.
			/// </summary>
			private async Task<IEnumerable<WebContentPositionCalculatedItem>> CalculateItemsAsync(int pagesCount, WebContentPositionCalculatingItem[] calculatingItems)
			{
#pragma warning disable 168
				List<WebContentPositionCalculatedItem> result = new List<WebContentPositionCalculatedItem>();
#pragma warning restore 168
				foreach (var calculatingItem in calculatingItems)
				{
					var itemCount = 0;
					if (calculatingItem.ItemStartIndex >= 0)
					{
						itemCount = await _webContentColumnizer.ExecuteGoToUserSelection(calculatingItem.ItemStartIndex, calculatingItem.ItemLength, false);
					}
					else
					{
						itemCount = 1;
					}
					var item = new WebContentPositionCalculatedItem(pagesCount + itemCount, calculatingItem.Item);
					result.Add(item);
				}
				return result;
			}

			/// <summary>
			/// Subscribes before loading, so a Columnized event raised during load or
			/// initialization is not missed. The initialization script starts columnizing.
			/// TrySetResult ignores later events for the same page.
			/// </summary>
			private async Task<int> LoadAndColumnizeAsync(Uri uri, CancellationToken cancellationToken)
			{
				var tcs = new TaskCompletionSource<int>();
				EventHandler<WebColumnizerDoneEventArgs> columnizerDoneHandler = (sender, args) =>
				{
					tcs.TrySetResult(args.PageCount);
				};
				_webContentColumnizer.Columnized += columnizerDoneHandler;
				await _offScreenBrowser.LoadPageAsync(uri, cancellationToken);
				cancellationToken.ThrowIfCancellationRequested();

				await _webContentColumnizer.ExecuteInitializationJsAsync(_columnsCount, null, false, _fontSize, true);
				cancellationToken.ThrowIfCancellationRequested();

				var task = await Task.WhenAny(tcs.Task, Task.Delay(WaitForFinishedMsec));
				if (task == tcs.Task)
				{
					// Safe to read without blocking, since WhenAny showed that this task has
					// completed.
					return tcs.Task.Result;
				}
				return -1;
			}

			/// <summary>
			/// Raised on the pass's own thread; the outer class's handlers post onward to the
			/// synchronization context.
			/// </summary>
			private void OnProgress(WebCountingPagesProgressEventArgs e)
			{
				Progress?.Invoke(this, e);
			}

			private void OnFinished(WebCountingPagesFinishedEventArgs e)
			{
				Finished?.Invoke(this, e);
			}

			private void OnError(WebCountingPagesErrorEventArgs e)
			{
				Error?.Invoke(this, e);
			}
		}
	}
}
