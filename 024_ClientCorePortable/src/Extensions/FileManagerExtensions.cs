/*
 * Adds whole-text UTF-8 reading and writing to IFileManager, converting between strings and
 * streams through StreamConverter and disposing each stream once it is used.
 */
using System.Text;
using Client.Core.Portable.Helpers;
using Client.Core.Portable.Interfaces;

namespace Client.Core.Portable.Extensions
{
    public static class FileManagerExtensions
    {
        public static void WriteAllText(this IFileManager fileManager, string filePath, string text)
        {
            // The file receives the UTF-8 text followed by one zero byte from
            // GetBytesWithNullTerminate.
            using (var stream = StreamConverter.ToStream(Encoding.UTF8.GetBytesWithNullTerminate(text)))
            {
                fileManager.Write(filePath, stream);
            }
        }

        public static string ReadAllText(this IFileManager fileManager, string filePath)
        {
            using (var stream = fileManager.Read(filePath))
            {
                var bytes = StreamConverter.ToBytes(stream);
                // Every byte is decoded, so a zero byte written by WriteAllText comes back as a
                // trailing '\0' character.
                return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }
        }
    }
}
