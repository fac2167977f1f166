namespace Client.ContentServices.Portable.Classes
{
	/// <summary>
	/// Strong page helper.
	/// </summary>
	/// With this implementation the GetPages function always excludes non existing page numbers from the page collection.
	/// Also, the GetPagesAsString function excludes non existing page numbers.
	public class StrongPageHelper : PageHelper
	{
		/// <summary>
		/// GetPages always removes missing pages, so a view may hold one page.
		/// </summary>
		protected override bool TruncateAtFilter {
			get { return true; }
		}

		/// <summary>
		/// Page strings list only existing pages.
		/// </summary>
		protected override bool TruncateAtString {
			get { return true; }
		}
	}
}
