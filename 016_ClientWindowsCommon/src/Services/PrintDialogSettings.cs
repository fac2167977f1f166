/*
 * Plain settings bag for a print dialog: which range options are allowed, the document name, and
 * the chosen and permitted page numbers.
 */
namespace Client.Windows.Common.Services
{
    public class PrintDialogSettings
    {
        public bool AllowCurrentPage { get; set; }
        public bool AllowPrintToFile { get; set; }
        public bool AllowSelection { get; set; }
        public bool AllowSomePages { get; set; }
        public string DocumentName { get; set; }
        public int FromPage { get; set; }
        public int ToPage { get; set; }
        public int MinimumPage { get; set; }
        public int MaximumPage { get; set; }
    }
}
