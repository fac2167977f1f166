/*
 * Computes the page numbers shown together in one view, in single or double page layout, with or
 * without a cover page. GetPages builds a view from the first in-range requested page. Previous,
 * next and shift offset the requested numbers, then pass them back through GetPages. Subclass
 * flags decide whether out-of-range numbers are dropped.
 */
using System.Linq;
using Client.ContentServices.Portable.Interfaces;

namespace Client.ContentServices.Portable.Classes
{
	public abstract class PageHelper : IPageHelper
	{
		/// <summary>
		/// Truncates at filter.
		/// </summary>
		/// Return `true` if the GetPages function should exclude page numbers that do not exist.
		protected abstract bool TruncateAtFilter { get; }

		/// <summary>
		/// Truncates at string.
		/// </summary>
		/// Return `true` if the GetPagesAsString function should exclude page numbers that do not exist.
		protected abstract bool TruncateAtString { get; }

		public int[] GetPages(IPaginal state, params int[] pageNumbers)
		{
			var pages = new int[0];

			if (pageNumbers.Any()) {
				// In range means 1..PagesCount; if no number is, FirstOrDefault gives 0, which
				// only a non-truncating subclass goes on to use.
				int firstPageNumber = pageNumbers.FirstOrDefault(p => IsPageValid(state, p));
				if (firstPageNumber > 0 || !TruncateAtFilter) {
					// With a cover page, even pairs with the next odd page, so 5 gives {4,5};
					// without one, odd pairs with the next even, so 5 gives {5,6}.
					if (state.WithDoublePage) {
						if (state.WithCoverPage)
							pages = (firstPageNumber % 2 == 0)
								? new[] { firstPageNumber, firstPageNumber + 1 }
								: new[] { firstPageNumber - 1, firstPageNumber };
						else
							pages = (firstPageNumber % 2 == 0)
								? new[] { firstPageNumber - 1, firstPageNumber }
								: new[] { firstPageNumber, firstPageNumber + 1 };
					} else {
						pages = new[] { firstPageNumber };
					}
				}
			}

			// With 9 pages, no cover and page 9, the view {9,10} becomes {9} under
			// TruncateAtFilter and stays {9,10} otherwise; no in-range page gives an empty array.
			var filteredPages = pages.Where(p => IsPageValid(state, p)).ToArray();
			if (!filteredPages.Any()) {
				return filteredPages;
			} else {
				if (TruncateAtFilter) 
					return filteredPages;
				else 
					return pages;
			}
		}

		public int GetPagesCountPerView(IPaginal state)
		{
			return state.WithDoublePage ? 2 : 1;
		}

		int GetShiftPageDelta(IPaginal state)
		{
			return !state.WithCoverPage ? +1 : -1;
		}

		/// <summary>
		/// The one-page delta goes forward without a cover page and backward with one, e.g.
		/// single-page layout turns {3} into {4} without a cover.
		/// </summary>
		public int[] GetShiftPages(IPaginal state, params int[] pageNumbers)
		{
			int pageDelta = GetShiftPageDelta(state);

			var shiftPages = pageNumbers.Select(p => p + pageDelta).ToArray();

			return GetPages(state, shiftPages);
		}

		/// <summary>
		/// Steps back by a whole view, 1 or 2 pages; next mirrors it, e.g. {2,3} with a cover
		/// becomes {4,5}.
		/// </summary>
		public int[] GetPreviousPages(IPaginal state, params int[] pageNumbers)
		{
			int maxPagesCountPerView = GetPagesCountPerView(state);

			var previousPages = pageNumbers.Select(p => p - maxPagesCountPerView).ToArray();

			return GetPages(state, previousPages);
		}

		public int[] GetNextPages(IPaginal state, params int[] pageNumbers)
		{
			int maxPagesCountPerView = GetPagesCountPerView(state);

			var nextPages = pageNumbers.Select(p => p + maxPagesCountPerView).ToArray();

			return GetPages(state, nextPages);
		}

		public int[] GetCurrentPages(IPaginal state)
		{
			return GetPages(state, state.PageNumbers);
		}

		public string GetPagesAsString(IPaginal state, params int[] pageNumbers)
		{
			var validPageNumbers = TruncateAtString ? pageNumbers.Where(p => IsPageValid(state, p)).ToArray() : pageNumbers;

			return validPageNumbers.Length == 0 ? string.Empty :
				string.Join("-", validPageNumbers.Select(p => p.ToString()));
			
		}

		public bool IsPageValid(IPaginal state, int pageNumber)
		{
			return pageNumber >= 1 && pageNumber <= state.PagesCount;
		}
	}
}
