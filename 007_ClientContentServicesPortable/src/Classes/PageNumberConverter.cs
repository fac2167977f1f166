/*
 * Converts between page numbers and zero-based view indexes. FromViewIndex works out the view's
 * first page and lets the injected helper expand and validate it into a full view. ToViewIndex
 * uses only the first number, and First() throws on an empty array.
 */
using System.Linq;
using Client.ContentServices.Portable.Interfaces;

namespace Client.ContentServices.Portable.Classes
{
	public class PageNumberConverter : IPageNumberConverter
	{
		readonly IPageHelper _pageHelper;

		public PageNumberConverter(IPageHelper pageHelper)
		{
			_pageHelper = pageHelper;
		}

		public int ToViewIndex(IPaginal state, params int[] pageNumbers)
		{
			var firstPageNumber = pageNumbers.First();

			int index;

			// With a cover page, pages 2 and 3 are view 1; without one, pages 3 and 4 are view 1.
			if (state.WithDoublePage) {
				if (state.WithCoverPage) {
					index = firstPageNumber / 2;
				} else {
					index = (firstPageNumber % 2 == 0) ? (firstPageNumber / 2 - 1) : (firstPageNumber / 2);
				}
			} else {
				index = firstPageNumber - 1;
			}

			return index;
		}

		public int[] FromViewIndex(IPaginal state, int viewIndex)
		{
			var firstPageNumber = 0;

			if (state.WithDoublePage) {
				if (viewIndex == 0) {
					firstPageNumber = 1;
				} else if (state.WithCoverPage) {
					firstPageNumber = viewIndex * 2;
				} else {
					firstPageNumber = (viewIndex * 2 + 1);
				}
			} else {
				firstPageNumber = viewIndex + 1;
			}

			return _pageHelper.GetPages(state, firstPageNumber);
		}
	}
}
