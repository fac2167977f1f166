/*
 * Carries the data for a position manager's error, finished and progress events. The error args
 * hold the exception, and the finished args hold the final total page count. The progress args
 * hold one processed URI with its index, its own page count, the running total and its calculated
 * items.
 */
using System;

namespace Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager.Events
{
	public class WebContentPositionManagerErrorEventArgs
	{
		public WebContentPositionManagerErrorEventArgs(Exception error) => Error = error;

		public Exception Error { get; }
	}

	public class WebContentPositionManagerFinishedsEventArgs : EventArgs
	{
		public int TotalPagesCount { get; set; }

		public WebContentPositionManagerFinishedsEventArgs(int totalPagesCount) => TotalPagesCount = totalPagesCount;
	}

	public class WebContentPositionManagerProgressEventArgs : EventArgs
	{
		public Uri Uri { get; }
		public int UriNumber { get; }
		public int PagesCount { get; }
		/// <summary>
		/// This is the only settable member of the progress args, so the running total can be
		/// changed after the args are built.
		/// </summary>
		public int TotalPagesCount { get; set; }
		public WebContentPositionCalculatedItem[] CalculatedItems { get; }

		public WebContentPositionManagerProgressEventArgs(Uri uri, int uriNumber, int pagesCount, int totalPagesCount,
			WebContentPositionCalculatedItem[] calculatedItems)
		{
			Uri = uri;
			PagesCount = pagesCount;
			TotalPagesCount = totalPagesCount;
			CalculatedItems = calculatedItems;
			UriNumber = uriNumber;
		}
	}
}
