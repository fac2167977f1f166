using System.IO;
using Client.Core.Portable.Interfaces;

namespace Client.Core.Classes
{
    /// <summary>
    /// IFileManager over the local file system; Write replaces the file and creates its folder.
    /// </summary>
    public class FileManager : IFileManager
    {
        public void Write(string filePath, Stream stream)
        {
            var directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            using (var file = File.Create(filePath))
            {
                stream.CopyTo(file);
            }
        }

        public Stream Read(string filePath)
        {
            return File.OpenRead(filePath);
        }

        public void Delete(string filePath)
        {
            File.Delete(filePath);
        }

        public bool Exists(string filePath)
        {
            return File.Exists(filePath);
        }
    }
}
