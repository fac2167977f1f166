/*
 * Declares file access inside a bundle, found by catalog and bundle ids. It can list file paths,
 * read a whole file, read a from–to byte range as a stream, or read file info.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Client.DataProviders.Portable.Interfaces
{
    public interface IBundleFileProvider
    {
        Task<IEnumerable<string>> GetFiles(string catalogId, string bundleId);

        Task<byte[]> GetFileData(string catalogId, string bundleId, string pathToFile);

        Task<Stream> GetFileDataPartial(string catalogId, string bundleId, string pathToFile, long @from, long to);

        Task<byte[]> GetFileInfo(string catalogId, string bundleId, string pathToFile);
    }
}
