namespace Client.ContentServices.Portable.Classes
{
	/// <summary>
	/// Soft page helper.
	/// </summary>
	/// With this implementation the GetPages function keeps non existing page numbers as long as at least one page of the view exists.
	/// Also, the GetPagesAsString function excludes non existing page numbers.
	public class SoftPageHelper : PageHelper
	{
		/// <summary>
		/// GetPages keeps missing pages while some page of the view exists.
		/// </summary>
		protected override bool TruncateAtFilter {
			get { return false; }
		}

		/// <summary>
		/// Page strings list only existing pages.
		/// </summary>
		protected override bool TruncateAtString {
			get { return true; }
		}
	}
}
