/*
 * Small shared helpers: wrapping a byte array in a stream, and a file-type determinator holding a
 * table of magic bytes by type name.
 */
using System.Collections.Generic;
using System.IO;

namespace Pelteno.Commons.Utils
{
    public static class StreamConverter
    {
        public static Stream ToStream(byte[] bytes)
        {
            // The stream reads the given array in place and cannot grow.
            return new MemoryStream(bytes);
        }
    }

    public interface IFileTypeDeterminator
    {
    }

    /// <summary>
    /// Knows file types by their leading magic bytes.
    /// </summary>
    public class MagicNumberFileTypeDeterminator : IFileTypeDeterminator
    {
        private readonly Dictionary<string, byte[]> _magicNumbers;

        public MagicNumberFileTypeDeterminator(Dictionary<string, byte[]> magicNumbers)
        {
            _magicNumbers = magicNumbers;
        }
    }
}
