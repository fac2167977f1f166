/*
 * Serves local file content for a URI request: the request's Path picks both the MIME type, looked
 * up through KnownMimeType, and the stream opened by the injected file manager. Both methods run
 * their synchronous work through Task.Run so callers can await it. The stream is returned open, so
 * the caller must dispose it.
 */
using System.IO;
using System.Threading.Tasks;
using Client.Core.Portable.Helpers;
using Client.Core.Portable.Interfaces;
using Client.Core.Portable.Models;

namespace Client.Core.Portable.Classes
{
    public class FileContentProvider : IFileContentProvider
    {
        readonly IFileManager _fileManager;

        public FileContentProvider(IFileManager fileManager)
        {
            _fileManager = fileManager;
        }

        public async Task<string> GetMimeType(UriRequest request)
        {
            return await Task.Run(() => KnownMimeType.FromPath(request.Path));
        }

        public async Task<Stream> ReadContent(UriRequest request)
        {
            return await Task.Run(() => _fileManager.Read(request.Path));
        }

        public IFileManager FileManager
        {
            get { return _fileManager; }
        }
    }
}
