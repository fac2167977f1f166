/*
 * Signals a missing zip entry with the ZipEntryNotFound code and no added detail.
 */
using Client.Core.Portable.Exceptions;
using Portable.Localization;

namespace Client.BundleServices.Portable.Exceptions
{
    public class ZipBundleSourceEntryNotFoundException : BaseException
    {
        public ZipBundleSourceEntryNotFoundException()
            : base(ErrorCodes.ZipEntryNotFound)
        {
        }
    }
}
