/*
 * Progress snapshot of received and total bytes plus a percent. Three shared instances give fixed
 * progress of 0, 32 and 100 percent over a total of 100.
 */
namespace Portable.Core.Models
{
    public class DownloadProgressInfo
    {
        public long TotalBytes { get; set; }
        public long ReceivedBytes { get; set; }
        /// <summary>
        /// Percent is stored as given, not derived from the byte counts.
        /// </summary>
        public int Percent { get; set; }

        public override string ToString()
        {
            // Received 50 of 200 at 25 percent prints "50/200 (25%)".
            return string.Format("{0}/{1} ({2}%)", ReceivedBytes, TotalBytes, Percent);
        }

        #region Static

        /// <summary>
        /// Reports 32 percent while zero bytes are received, because the fields are independent.
        /// </summary>
        public static DownloadProgressInfo MagicHangs = new DownloadProgressInfo
        {
            Percent = 32,
            ReceivedBytes = 0,
            TotalBytes = 100
        };

        public static DownloadProgressInfo MagicZero = new DownloadProgressInfo
        {
            Percent = 0,
            ReceivedBytes = 0,
            TotalBytes = 100
        };

        public static DownloadProgressInfo MagicCompleted = new DownloadProgressInfo
        {
            Percent = 100,
            ReceivedBytes = 100,
            TotalBytes = 100
        };

        #endregion

    }
}
