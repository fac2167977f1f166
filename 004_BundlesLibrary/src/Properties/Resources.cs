/*
 * Supplies fixed English messages for streams that cannot seek, read or write, and for an offset
 * and count that overrun a buffer; each property returns a literal.
 */
namespace BundlesLibrary.Properties
{
	internal static class Resources
	{
		internal static string NotSupported_UnseekableStream
		{
			get { return "Stream does not support seeking."; }
		}

		internal static string NotSupported_UnreadableStream
		{
			get { return "Stream does not support reading."; }
		}

		internal static string NotSupported_UnwritableStream
		{
			get { return "Stream does not support writing."; }
		}

		internal static string Buffer_InvalidBufferLength
		{
			get { return "Offset and count exceed the buffer length."; }
		}
	}
}
