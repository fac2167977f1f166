/*
 * Declares the members every search hit exposes: its page, URI, title, element index and text
 * pieces, plus GetFullText for one combined string.
 */
namespace Client.EPubPdfSearch.Portable.Interfaces
{
    public interface IEpubPdfSearchResult
    {
        int PageNum { get; set; }

        string PageUri { get; set; }

        string LeftText { get; set; }

        string RightText { get; set; }

        string FindText { get; set; }

        string MiddleText { get; set; }

        string Title { get; set; }

        int ElementIndex { get; set; }

        string GetFullText();
    }
}
