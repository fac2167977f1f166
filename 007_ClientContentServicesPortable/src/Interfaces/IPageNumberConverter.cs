/*
 * Maps page numbers to zero-based view indexes and back.
 */
namespace Client.ContentServices.Portable.Interfaces
{
	public interface IPageNumberConverter
	{
		int ToViewIndex(IPaginal state, params int[] pageNumbers);

		int[] FromViewIndex(IPaginal state, int viewIndex);
	}
}
