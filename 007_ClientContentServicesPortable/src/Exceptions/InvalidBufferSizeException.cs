/*
 * Exception for an invalid buffer size, carrying the InvalidBufferSize error code.
 */
using Client.Core.Portable.Exceptions;
using Portable.Localization;

namespace Client.ContentServices.Portable.Exceptions
{
	public class InvalidBufferSizeException : BaseException
	{
		public InvalidBufferSizeException()
			: base(ErrorCodes.InvalidBufferSize)
		{
		}
	}
}
