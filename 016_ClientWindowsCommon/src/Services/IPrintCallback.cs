/*
 * Describes an asynchronous print flow. A callback shows a dialog built from settings, and the
 * dialog result reports success, the page range choice and the page and paper sizes. The result
 * prints by calling a page delegate with caller-supplied state.
 */
using System.Threading.Tasks;
using System.Windows;

namespace Client.Windows.Common.Services
{
    public interface IPrintCallback
    {
        #region public methods
        Task<IPrintDialogResult> ShowDialogAsync(PrintDialogSettings settings);
        #endregion
    }

    public interface IPrintDialogResult
    {
        #region public properties
        bool Successed { get; }
        Size PageSize { get; }
        PrintPageRangeType PageRangeType { get; }
        int FromPage { get; }
        int ToPage { get; }
        Size PaperSize { get; }
        #endregion

        #region public methods
        Task PrintAsync(PrintPageDelegate printDelegate, object state);
        #endregion
    }

    /// <summary>
    /// Says which pages the dialog selected; the result exposes FromPage and ToPage alongside this
    /// value.
    /// </summary>
    public enum PrintPageRangeType
    {
        AllPages,
        UserPages,
        CurrentPage,
        UserSelection
    }

    public delegate bool PrintPageDelegate(PrintPageSettings settings);
}
