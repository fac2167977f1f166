/*
 * Defines the default stream buffer size as a compile-time constant.
 */
namespace Client.ContentServices.Portable.Constants
{
	public static class StreamConstants
	{
		public const int DefaultBufferSize = 8192;
	}
}
