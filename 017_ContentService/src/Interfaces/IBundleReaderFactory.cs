/*
 * Hands out bundle readers by file path and closes one by path.
 */
using System.Threading.Tasks;

namespace ContentService.Interfaces
{
    public interface IBundleReaderFactory
    {
        Task<IBundleReader> Create(string path);

        Task CloseReader(string path);
    }
}
