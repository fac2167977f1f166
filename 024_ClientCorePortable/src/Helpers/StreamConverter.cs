/*
 * Converts between byte arrays and streams, and compares the bytes two streams have left chunk by
 * chunk.
 */
using System;
using System.IO;
using System.Linq;

namespace Client.Core.Portable.Helpers
{
    public static class StreamConverter
    {
        public static Stream ToStream(byte[] bytes)
        {
            return new MemoryStream(bytes);
        }

        public static byte[] ToBytes(Stream stream)
        {
            // A non-seekable stream has no Length and no settable Position, so it is first copied
            // into a MemoryStream. That copy is seekable, so the loop body runs at most once, and
            // the original stream is left read to its end.
            while (stream.CanSeek == false)
            {
                // cant read length from network streams - copy to memory
                stream = ToMemory(stream);
            }
            
            // Remember and restore the caller's position so that reading everything from offset 0
            // leaves the stream where it was.
            var position = stream.Position;
            stream.Position = 0;

            var bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);

            stream.Position = position;

            return bytes;
        }

        public static Stream ToMemory(Stream stream)
        {
            // After CopyTo the returned stream is positioned at its end, so a caller reading it
            // directly must rewind first.
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory;
        }

        public static bool StreamEquals(Stream stream1, Stream stream2)
        {
// ReSharper disable InconsistentNaming
            const int ChunkSize = 1024 * 1024;
// ReSharper restore InconsistentNaming
            var buffer1 = new byte[ChunkSize];
            var buffer2 = new byte[ChunkSize];
            // Both streams are read from their current positions in 1,048,576-byte chunks. Two
            // empty streams give counts 0 and 0 on the first pass and return true. Two equal
            // streams of 1.5 MiB match after one full chunk, then a 524,288-byte chunk, then a
            // final 0.
            while (true)
            {
                int count1 = stream1.Read(buffer1, 0, ChunkSize);
                int count2 = stream2.Read(buffer2, 0, ChunkSize);

                if (count1 != count2)
                {
                    return false;
                }

                if (count1 == 0)
                {
                    return true;
                }

                if (!buffer1.Take(count1).SequenceEqual(buffer2.Take(count2)))
                {
                    return false;
                }
            }
        }
    }
}
