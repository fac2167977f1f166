/*
 * Holds one piece of content: its data as a task that yields a stream, plus mime type, encoding
 * and loading state. The first constructor sets only encoding (default "utf-8") and loading state,
 * and leaves Data and MimeType null. The stream constructor chains to it for those two values and
 * then fills in the rest.
 */
using Client.Core.Portable.Enums;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;

namespace Client.Core.Portable.Models
{
    public class Content
    {
        public Content(string encoding = "utf-8", ContentLoadingState loadingState = ContentLoadingState.None)
        {
            LoadingState = loadingState;
            Encoding = encoding;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments", Justification = "<Pending>")]
        public Content(System.IO.Stream data, string mimeType, string encoding = "utf-8", ContentLoadingState loadingState = ContentLoadingState.None)
            : this(encoding, loadingState)
        {
            MimeType = mimeType;
            // The lambda only returns the given stream, so nothing is read or copied, and awaiting
            // Data yields that same stream object.
            Data = Task.Run(() => data);
        }

        /// <summary>
        /// Content's loading state.
        /// </summary>
        public ContentLoadingState LoadingState { get; set; }
        /// <summary>
        /// Content's data.
        /// </summary>
        public Task<Stream> Data { get; set; }
        /// <summary>
        /// Content's mime type.
        /// </summary>
        public string MimeType { get; set; }
        /// <summary>
        /// Content's encoding.
        /// </summary>
        public string Encoding { get; set; }
    }
}
