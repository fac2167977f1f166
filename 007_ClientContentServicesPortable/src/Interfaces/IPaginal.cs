/*
 * Paginated content state: page count, current page numbers, layout flags and a change event.
 */
using System;

namespace Client.ContentServices.Portable.Interfaces
{
	public interface IPaginal
	{
		int PagesCount { get; }

		int[] PageNumbers { get; }

		bool WithCoverPage { get; }

		bool WithDoublePage { get; }

		event EventHandler PagesChanged;
	}
}
