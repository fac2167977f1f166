/*
 * Works with files by path: ensuring the path exists, opening and creating files, checking
 * existence, and returning a CRC-32 checksum as a string.
 */
using System.IO;
using System.Threading.Tasks;

namespace ContentService.Interfaces
{
    public interface IFilesStorage
    {
        Task EnsurePathExist(string path);

        Task<Stream> Open(string path);

        Task<Stream> Create(string path);

        Task<bool> IsExists(string path);

        Task<string> GetCrc32(string path);
    }
}
