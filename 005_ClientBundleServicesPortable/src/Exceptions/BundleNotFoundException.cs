/*
 * Signals a missing bundle with the BundleNotFound code and the localized content-not-found text
 * as extra detail.
 */
using Client.Core.Portable.Exceptions;
using Portable.Localization;

namespace Client.BundleServices.Portable.Exceptions
{
    public class BundleNotFoundException : BaseException
    {
        public BundleNotFoundException()
            : base(ErrorCodes.BundleNotFound)
        {
            Additional = AppStrings.ContentNotFoundMessage;
        }
    }
}
