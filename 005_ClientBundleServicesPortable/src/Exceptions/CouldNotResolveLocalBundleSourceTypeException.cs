/*
 * Thrown by the header resolver when a stream's leading bytes match no known format; carries only
 * its error code.
 */
using Client.Core.Portable.Exceptions;
using Portable.Localization;

namespace Client.BundleServices.Portable.Exceptions
{
    public class CouldNotResolveLocalBundleSourceTypeException : BaseException
    {
        public CouldNotResolveLocalBundleSourceTypeException()
            : base(ErrorCodes.CouldNotResolveLocalBundleSourceType)
        {
        }
    }
}
