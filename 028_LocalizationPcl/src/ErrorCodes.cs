/*
 * Defines the application's error codes as string constants, each equal to its own name, so a code
 * that is logged or compared reads the same as its constant.
 */
namespace Portable.Localization
{
    /// <summary>
    /// Codes of the application's errors (the code a BaseException is made with).
    /// </summary>
    public static class ErrorCodes
    {
        /// <summary>
        /// These are const, so each value is compiled into the code that uses it, and changing one
        /// means rebuilding every assembly that refers to it.
        /// </summary>
        public const string BundleNotFound = "BundleNotFound";
        public const string CouldNotResolveLocalBundleSourceType = "CouldNotResolveLocalBundleSourceType";
        public const string InvalidBundleSourceType = "InvalidBundleSourceType";
        public const string InvalidUriForBundleRequest = "InvalidUriForBundleRequest";
        public const string PeltenoBundleSourceFileNotFound = "PeltenoBundleSourceFileNotFound";
        public const string PeltenoBundleSourceIOError = "PeltenoBundleSourceIOError";
        public const string PeltenoBundleSourceNotFound = "PeltenoBundleSourceNotFound";
        public const string ZipEntryNotFound = "ZipEntryNotFound";
        public const string AudioPlayerError = "AudioPlayerError";
        public const string AudioRecorderError = "AudioRecorderError";
        public const string EmptyStreamError = "EmptyStreamError";
        public const string InvalidBufferSize = "InvalidBufferSize";
        public const string InvalidPageNumber = "InvalidPageNumber";
        public const string InvalidStreamRange = "InvalidStreamRange";
        public const string StreamNotSeekableError = "StreamNotSeekableError";
    }
}
