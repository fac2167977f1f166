/*
 * Exception for a stream that cannot seek, carrying the StreamNotSeekableError code.
 */
using Client.Core.Portable.Exceptions;
using Portable.Localization;

namespace Client.ContentServices.Portable.Exceptions
{
	public class StreamNotSeekableException : BaseException
	{
		public StreamNotSeekableException()
			: base(ErrorCodes.StreamNotSeekableError)
		{
		}
	}
}
