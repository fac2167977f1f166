/*
 * Gives callers file-system access for checking, opening, creating and checksumming files. The
 * methods are async in signature only and do all their work synchronously. Open and Create return
 * null instead of throwing. GetCrc32 reads through Open and returns an empty string when the file
 * cannot be opened.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using ContentService.Interfaces;

using Crc32C;

namespace ContentService.WindowsPlatform
{
    public class WindowsFilesStorage : IFilesStorage
    {
        public async Task EnsurePathExist(string path)
        {
            // CreateDirectory also builds any missing parent directories.
            if (Directory.Exists(path))
            {
                return;
            }

            Directory.CreateDirectory(path);
        }

        public async Task<Stream> Open(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                // FileShare.ReadWrite lets other handles keep writing while this one reads.
                return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch (Exception)
            {
            }

            // Returns null when the file is missing or opening it throws. The caller disposes any
            // stream it gets.
            return null;
        }

        public async Task<bool> IsExists(string path)
        {
            return File.Exists(path);
        }

        public async Task<string> GetCrc32(string path)
        {
            using (Stream stream = await this.Open(path))
            {
                if (stream == null)
                {
                    return string.Empty;
                }

                var buffer = new byte[8192];

                // The first chunk starts the checksum with Compute, and later chunks extend it
                // with Append. An empty file skips the loop and returns "0".
                uint crc32 = 0;
                bool first = true;

                // Comparing Length with Position only works on a seekable stream, which the
                // FileStream from Open is.
                while (stream.Length != stream.Position)
                {
                    int readBytes = stream.Read(buffer, 0, buffer.Length);

                    if (first)
                    {
                        first = false;
                        crc32 = Crc32CAlgorithm.Compute(buffer, 0, readBytes);
                    }
                    else
                    {
                        crc32 = Crc32CAlgorithm.Append(crc32, buffer, 0, readBytes);
                    }
                }

                return crc32.ToString();
            }
        }

        public async Task<Stream> Create(string path)
        {
            if (File.Exists(path))
            {
                // Deleting an existing file first lets CreateNew succeed, so an old file is
                // replaced.
                File.Delete(path);
            }

            try
            {
                // FileShare.Read lets readers open the file while it is being written.
                return new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.Read);
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
