/*
 * Asynchronously reports the MIME type for a URI request's content.
 */
using System.Threading.Tasks;
using Client.Core.Portable.Models;

namespace Client.Core.Portable.Interfaces
{
    public interface IMimeTypeProvider
    {
        Task<string> GetMimeType(UriRequest request);
    }
}
