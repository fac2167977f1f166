/*
 * Asynchronously processes a URI request and returns the resulting request.
 */
using System.Threading.Tasks;
using Client.Core.Portable.Models;

namespace Client.Core.Portable.Interfaces
{
    public interface IUriRequestHandler
    {
        Task<UriRequest> Handle(UriRequest request);
    }
}
