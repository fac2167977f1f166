/*
 * Empty-stream exception, used by GetBytesRange's non-empty stream requirement, with code
 * EmptyStreamError.
 */
using Client.Core.Portable.Exceptions;
using Portable.Localization;

namespace Client.ContentServices.Portable.Exceptions
{
	public class EmptyStreamException : BaseException
	{
		public EmptyStreamException()
			: base(ErrorCodes.EmptyStreamError)
		{
		}
	}
}
