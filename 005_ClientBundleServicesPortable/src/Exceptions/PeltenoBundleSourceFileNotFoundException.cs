using Client.Core.Portable.Exceptions;
using Portable.Localization;

namespace Client.BundleServices.Portable.Exceptions
{
    /// <summary>
    /// Raised when a named file is missing from a Pelteno bundle; the name goes into the message.
    /// </summary>
    public class PeltenoBundleSourceFileNotFoundException : BaseException
    {
        public PeltenoBundleSourceFileNotFoundException(string fileName)
            : base(ErrorCodes.PeltenoBundleSourceFileNotFound)
        {
            Additional = string.Format(AppStrings.FileNotFoundTemplate, fileName);
        }
    }
}
