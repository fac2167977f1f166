/*
 * Content file provider that can also resolve a request to its main file path asynchronously.
 */
using System.Threading.Tasks;
using Client.BundleServices.Portable.Classes;
using Client.ContentServices.Portable.Interfaces;

namespace Client.BundleServices.Portable.Interfaces
{
    public interface IBundleFileProvider : IContentFileProvider
    {
        Task<string> GetMainFilePathAsync(BundleRequest request);
    }
}
