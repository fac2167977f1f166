/*
 * Encodes a string with one '\0' appended; in UTF-8, "ab" becomes bytes 61 62 00.
 */
using System.Text;

namespace Client.Core.Portable.Extensions
{
    public static class EncodingExtensions
    {
        public static byte[] GetBytesWithNullTerminate(this Encoding encoding, string s)
        {
            return encoding.GetBytes(s + "\0");
        }
    }
}
