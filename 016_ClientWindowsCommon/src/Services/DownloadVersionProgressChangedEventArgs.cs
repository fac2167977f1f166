/*
 * Progress report for an update download, carrying the temporary file path and the byte counts
 * from WebClient's progress event.
 */
using System;

namespace Client.Windows.Common.Services
{
    public class DownloadVersionProgressChangedEventArgs : EventArgs
    {
        public DownloadVersionProgressChangedEventArgs(string filePath, long bytesReceived, long totalBytesToReceive)
        {
            FilePath = filePath;
            BytesReceived = bytesReceived;
            TotalBytesToReceive = totalBytesToReceive;
        }

        public string FilePath { get; private set; }
        public long BytesReceived { get; private set; }
        /// <summary>
        /// A percentage is BytesReceived * 100 / TotalBytesToReceive; for example, 512 of 2048
        /// gives 25.
        /// </summary>
        public long TotalBytesToReceive { get; private set; }
    }
}
