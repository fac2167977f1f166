/*
 * Event data for the end of an update download: success and cancellation flags, the version, where
 * the file ended up, and any error.
 */
using System;

namespace Client.Windows.Common.Services
{
    public class DownloadVersionCompletedEventArgs : EventArgs
    {
        public DownloadVersionCompletedEventArgs(bool successed, bool cancelled, IReleaseVersionInfo versionInfo, string filePath, Exception error)
        {
            Successed = successed;
            Cancelled = cancelled;
            VersionInfo = versionInfo;
            FilePath = filePath;
            Error = error;
        }

        public bool Successed { get; private set; }
        public bool Cancelled { get; private set; }
        public IReleaseVersionInfo VersionInfo { get; private set; }
        /// <summary>
        /// The final .exe path after a successful rename, otherwise the temporary .tmp path that
        /// was being written.
        /// </summary>
        public string FilePath { get; private set; }
        public Exception Error { get; private set; }
    }
}
