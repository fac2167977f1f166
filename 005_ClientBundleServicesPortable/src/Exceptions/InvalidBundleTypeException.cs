/*
 * Reports an unsupported bundle source type through the InvalidBundleSourceType error code alone.
 */
using Client.Core.Portable.Exceptions;
using Portable.Localization;

namespace Client.BundleServices.Portable.Exceptions
{
    public class InvalidBundleTypeException : BaseException
    {
        public InvalidBundleTypeException()
            : base(ErrorCodes.InvalidBundleSourceType)
        {
        }
    }
}
