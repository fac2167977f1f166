/*
 * Defines the view-state key name for page numbers.
 */
namespace Client.ContentServices.Portable.Constants
{
	public static class PaginalContentViewStateConstants
	{
		public const string PageNumbersKey = "PageNumbers";
	}
}
