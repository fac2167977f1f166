/*
 * Uses the same InvalidBundleSourceType code as InvalidBundleTypeException, so only the exception
 * type tells them apart.
 */
using Client.Core.Portable.Exceptions;
using Portable.Localization;

namespace Client.BundleServices.Portable.Exceptions
{
    public class InvalidFileSourceTypeException : BaseException
    {
        public InvalidFileSourceTypeException()
            : base(ErrorCodes.InvalidBundleSourceType)
        {
        }
    }
}
