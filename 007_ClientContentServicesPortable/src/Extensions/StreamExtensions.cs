/*
 * Byte-reading helpers for streams. GetBytesRange turns an optional inclusive range into a
 * position and count for GetBytes, which seeks and then reads until the count is filled or the
 * stream ends. ToMemoryStream copies into a rewound memory stream and by default disposes the
 * source, as GetAllBytes does.
 */
using System;
using System.IO;
using Client.Core.Portable.Helpers;
using Client.ContentServices.Portable.Exceptions;

namespace Client.ContentServices.Portable.Extensions
{
	public static class StreamExtensions
	{
		public static byte[] GetBytesRange(this Stream stream, long? from = null, long? to = null)
		{
			Contract.Requires<EmptyStreamException>(stream.Length > 0);

			var begin = from ?? 0;
			var end = to ?? stream.Length - 1;

			Contract.Requires<InvalidStreamRangeException>(!(begin < 0 || end < 0));
			Contract.Requires<InvalidStreamRangeException>(begin <= end);
			Contract.Requires<InvalidStreamRangeException>(begin < stream.Length);

			// Bounds are inclusive and end is clamped to the last byte, e.g. length 100, from 90
			// and to 200 give count 10 (bytes 90..99).
			end = Math.Min(end, stream.Length - 1);

			var count = (int)(end - begin) + 1;

			return GetBytes(stream, begin, count);
		}

		public static byte[] GetBytes(this Stream stream, long position, int count)
		{
			Contract.Requires<InvalidStreamRangeException>(!(position < 0 || count < 0));
			Contract.Requires<InvalidStreamRangeException>(count <= position + stream.Length);

			if (count == 0)
				return new byte[0];

			stream.Position = position;

			int index = 0;

			var bytes = new byte[count];
			var rest = count;
			// Read may return fewer bytes than asked, so it loops; if the stream ends early, the
			// rest of the array stays zero.
			while (rest != 0) {
				int read = stream.Read(bytes, index, rest);
				if (read <= 0)
					break;
				
				index += read;
				rest -= read;
			}

			return bytes;
		}

		public static byte[] GetAllBytes(this Stream stream)
		{
			using (var memory = stream.ToMemoryStream()) {
				return memory.ToArray();
			}
		}

		public static MemoryStream ToMemoryStream(this Stream stream, bool disposeSourceStream = true)
		{
			var memory = new MemoryStream();
			stream.CopyTo(memory);

			if (disposeSourceStream)
				stream.Dispose();

			memory.Position = 0;

			return memory;
		}
	}
}
