/*
 * Asynchronously opens a content stream for a URI request.
 */
using System.IO;
using System.Threading.Tasks;
using Client.Core.Portable.Models;

namespace Client.Core.Portable.Interfaces
{
    public interface IContentReader
    {
        Task<Stream> ReadContent(UriRequest request);
    }
}
