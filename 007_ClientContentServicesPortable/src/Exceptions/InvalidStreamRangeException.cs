/*
 * Range error used by the stream byte-reading helpers' position, count and bound checks.
 */
using Client.Core.Portable.Exceptions;
using Portable.Localization;

namespace Client.ContentServices.Portable.Exceptions
{
	public class InvalidStreamRangeException : BaseException
	{
		public InvalidStreamRangeException()
			: base(ErrorCodes.InvalidStreamRange)
		{
		}
	}
}
