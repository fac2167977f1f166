/*
 * Download states; Cancel and Completed are aliases equal to Canceled and Complete.
 */
namespace Portable.Core.Models
{

    public enum DownloadState
    {
        NoState,
        Download,
        Complete,
        Error,
        Canceled,
        New,
        Pending,
        Cached_Valid,
        Downloading,
        Progress,
        Cancel = Canceled,
        Completed = Complete,
    }
}
