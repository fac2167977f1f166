using Client.Core.Portable.Exceptions;
using Portable.Localization;

namespace Client.BundleServices.Portable.Exceptions
{
    /// <summary>
    /// Raised when reading a Pelteno bundle source fails with an I/O error.
    /// </summary>
    public class PeltenoBundleSourceIOException : BaseException
    {
        public PeltenoBundleSourceIOException()
            : base(ErrorCodes.PeltenoBundleSourceIOError)
        {
        }
    }
}
