/*
 * Lists two view targets for a collection item: LeaseInfo and DownloadAndWait.
 */
namespace Client.Wpf.ViewModel
{
    public enum CollectionItemViewTarget
    {
        LeaseInfo,
        DownloadAndWait
    }
}
