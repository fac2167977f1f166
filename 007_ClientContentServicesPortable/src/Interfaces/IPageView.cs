/*
 * A clearable view of one page that reports its number and size.
 */
using Models.Portable.Geometry;

namespace Client.ContentServices.Portable.Interfaces
{
	public interface IPageView
	{
		int PageNumber { get; }

		SizeF GetPageSize();

		void Clear();
	}
}
