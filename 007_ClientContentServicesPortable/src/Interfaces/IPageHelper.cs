/*
 * Page-layout operations over an IPaginal: computing the pages of a view, stepping to neighboring
 * views, validating numbers and formatting pages as text.
 */
namespace Client.ContentServices.Portable.Interfaces
{
	public interface IPageHelper
	{
		int[] GetPreviousPages(IPaginal state, params int[] pageNumbers);

		int[] GetShiftPages(IPaginal state, params int[] pageNumbers);

		int[] GetNextPages(IPaginal state, params int[] pageNumbers);

		bool IsPageValid(IPaginal state, int pageNumber);

		int[] GetPages(IPaginal state, params int[] pageNumbers);

		int[] GetCurrentPages(IPaginal state);

		int GetPagesCountPerView(IPaginal state);

		string GetPagesAsString(IPaginal state, params int[] pageNumbers);
	}
}
