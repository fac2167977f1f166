/*
 * Declares an asynchronous lookup of the package file's address from a base address.
 */
using System.Threading.Tasks;

namespace Client.EpubServices.Portable.Interfaces
{
    public interface IEpubPackageFileUriExtractor
    {
        Task<string> GetPackageFileUriAsync(string baseUri);
    }
}
