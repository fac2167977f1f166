/*
 * Shared bundle names: the accepted bundle file extensions, and the app and bundle URI schemes,
 * taken from UriHelper.
 */
namespace Client.Core.Portable.Helpers
{
    public static class Globals
    {
        public static readonly string[] SupportedBundleExtensions = { UriHelper.LocalBundleExtension, ".obbetro" };

        public const string AppScheme = UriHelper.AppScheme;

        public const string BundleScheme = UriHelper.BundleScheme;
    }
}
