/*
 * Defines a component that lays out a set of URIs into pages in an offscreen browser for a given
 * column count and font size. It reports through Starting, Progress, Finished and Error events. A
 * page is found either by one global number or by a URI plus a sub-page number within it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager.Events;
using Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager.Models;

namespace Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager
{
	public interface IWebContentPositionManager
	{
		int PagesCount { get; }

		event EventHandler Starting;
		event EventHandler<WebContentPositionManagerProgressEventArgs> Progress;
		event EventHandler<WebContentPositionManagerFinishedsEventArgs> Finished;
		event EventHandler<WebContentPositionManagerErrorEventArgs> Error;

		Task StartWithAsync(int columnsCount, int fontSize, IWebOffScreenBrowser offScreenBrowser,
			IEnumerable<WebContentPositionCalculatingItem> calculatingItems);

		/// <summary>
		/// Takes the same inputs as StartWithAsync, so a caller can lay the content out again with
		/// new columns or a new font size.
		/// </summary>
		Task RestartWithAsync(int columnsCount, int fontSize, IWebOffScreenBrowser offScreenBrowser,
			IEnumerable<WebContentPositionCalculatingItem> calculatingItems);

		WebContentPageInfo GetPageInfo(int globalPageNumber);
		WebContentPageInfo GetPageInfo(Uri pageUri, int subPageNumber);

		bool ContainsPage(int globalPageNumber);

		Task<WebContentPositionCalculatedItem> AddAndCalculateItemAsync(
			WebContentPositionCalculatingItem calculatingItem, System.Threading.CancellationToken cancellationToken);

		void AddCalculatingItems(IEnumerable<WebContentPositionCalculatingItem> calculatingItem);
		void RemoveCalculatingItem(string itemId);
	}
}
