using System.IO;

namespace Client.Windows.Common.DataProviders.RemoteStreamSupport
{
    /// <summary>
    /// Source of a remote file read in parts.
    /// </summary>
    public interface IPartialDataProvider
    {
        /// <summary>
        /// Bytes from..to (both inclusive), the stream positioned at byte "from"; it may hold more
        /// bytes after "to".
        /// </summary>
        Stream GetPartialData(long from, long to);

        long Length { get; }
    }
}
