/*
 * Adds an extension that formats a bundle download status as "received / total (progress)%", with
 * both byte counts put through ByteSizeHelper, so a Progress of 42 ends in "(42)%".
 */
using DalraRex;
using Client.Core.Portable.Helpers;

namespace Client.Wpf.ViewModel
{
    internal static class BundleDownloadStatusHelper
    {
        public static string ToStatusString(this BundleDownloadStatus s)
        {
            var receivedSize = ByteSizeHelper.ToString(s.ReceivedBytes);
            var totalSize = ByteSizeHelper.ToString(s.TotalBytes);
            return string.Format("{0} / {1} ({2})%", receivedSize, totalSize, s.Progress);
        }
    }
}
