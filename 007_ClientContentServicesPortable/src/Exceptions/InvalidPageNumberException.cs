/*
 * Exception for an invalid page number, carrying the InvalidPageNumber error code through
 * BaseException.
 */
using Client.Core.Portable.Exceptions;
using Portable.Localization;

namespace Client.ContentServices.Portable.Exceptions
{
    public class InvalidPageNumberException : BaseException
    {
        public InvalidPageNumberException()
            : base(ErrorCodes.InvalidPageNumber)
        {
        }
    }
}
