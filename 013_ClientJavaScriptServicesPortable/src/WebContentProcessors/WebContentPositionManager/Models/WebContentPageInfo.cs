/*
 * Locates one page by its URI, that URI's index in the run, the sub-page within it, and the global
 * page number, which alone can be reassigned.
 */
using System;
using Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager.Events;

namespace Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager.Models
{
	public class WebContentPageInfo
	{
		public WebContentPageInfo(Uri uri, int uriNumber, int subPageNumber, int pageNumber)
		{
			Uri = uri;
			UriNumber = uriNumber;
			SubPageNumber = subPageNumber;
			PageNumber = pageNumber;
		}

		public Uri Uri { get; }
		public int UriNumber { get; }
		public int SubPageNumber { get; }
		public int PageNumber { get; set; }
	}
}
