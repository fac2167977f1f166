using Client.Core.Portable.Exceptions;
using Portable.Localization;

namespace Client.BundleServices.Portable.Exceptions
{
    /// <summary>
    /// Raised when the Pelteno bundle source itself cannot be found.
    /// </summary>
    public class PeltenoBundleSourceNotFoundException : BaseException
    {
        public PeltenoBundleSourceNotFoundException()
            : base(ErrorCodes.PeltenoBundleSourceNotFound)
        {
        }
    }
}
