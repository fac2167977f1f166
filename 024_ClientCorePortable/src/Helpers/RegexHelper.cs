using System.Text.RegularExpressions;

namespace Client.Core.Portable.Helpers
{
    /// <summary>
    /// Patterns of the application's URIs. Bundle patterns name the groups uriScheme, baseUri, path
    /// (local bundle file), catalogId (service bundle) and filePath.
    /// </summary>
    public static class RegexHelper
    {
        public static string LocalBundleFileRegex => GetLocalBundleFileRegex(UriHelper.LocalBundleExtension);

        public const string ServiceBundleFileRegex = @"^(?<baseUri>(?<uriScheme>\w+)://catalog/(?<catalogId>[a-z0-9\-]+)/bundle)/?(?<filePath>[^\?#]*)";

        public const string DomainRegex = @"^\w+://(?<domain>[^/:\?#]+)";

        public const string SchemeRegex = "^{0}://";

        public static string GetLocalBundleFileRegex(string extension)
        {
            return @"^(?<baseUri>(?<uriScheme>\w+)://(?<path>.*?" + Regex.Escape(extension) + @"))(/+(?<filePath>[^\?#]*))?([\?#].*)?$";
        }
    }
}
