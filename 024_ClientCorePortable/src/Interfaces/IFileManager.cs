/*
 * Stream-based file storage contract: write, read, delete and existence check by path.
 */
using System.IO;

namespace Client.Core.Portable.Interfaces
{
    public interface IFileManager
    {
        void Write(string filePath, Stream stream);

        Stream Read(string filePath);

        void Delete(string filePath);

        bool Exists(string filePath);
    }
}
