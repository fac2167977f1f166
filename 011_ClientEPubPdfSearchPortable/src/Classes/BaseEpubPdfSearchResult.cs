/*
 * Stores one search hit in settable properties: the matched text, the text around it, and where it
 * was found by page, URI, title and element index.
 */
using Client.EPubPdfSearch.Portable.Interfaces;

namespace Client.EPubPdfSearch.Portable.Classes
{
    public class BaseEpubPdfSearchResult : IEpubPdfSearchResult
    {
        public BaseEpubPdfSearchResult()
        {
            Title = "";
            FindText = "";
            LeftText = "";
            RightText = "";
            MiddleText = "";            
        }


        public virtual string GetFullText()
        {

            // Joins left, matched and right text in that order, leaving MiddleText out, so "a " +
            // "cat" + " sat" gives "a cat sat".
            return LeftText + FindText + RightText;

        }


        public int ElementIndex { get; set; }

        public string FindText { get; set; }

        public string LeftText { get; set; }

        public string MiddleText { get; set; }

        public int PageNum { get; set; }

        public string PageUri { get; set; }

        public string RightText { get; set; }

        public string Title { get; set; }
    }
}
