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

        /// <summary>
        /// The sign-in page's redirect to the entrance address with the code (or "wrong"), e.g.
        /// lordarel://entrance?code=ab12. Used without format arguments: it holds no braces.
        /// </summary>
        public const string SuccessAuthRegexTemplate = @"^" + UriHelper.AppScheme + @"://entrance/?\?(?:[^#]*&)?code=(?<code>[^&#]*)";

        /// <summary>
        /// A catalog item's address carrying a sign-in code, e.g. lordarel://catalog/42/bundle/?code=ab12.
        /// </summary>
        public const string CatalogBundleWithEntranceCode = @"^" + UriHelper.AppScheme + @"://catalog/(?<catalogId>[^/\?#]+)[^\?#]*\?(?:[^#]*&)?code=(?<entranceCode>[^&#]*)";

        public const string ServiceBundleFileRegex = @"^(?<baseUri>(?<uriScheme>\w+)://catalog/(?<catalogId>[a-z0-9\-]+)/bundle)/?(?<filePath>[^\?#]*)";

        public const string DomainRegex = @"^\w+://(?<domain>[^/:\?#]+)";

        public const string SchemeRegex = "^{0}://";

        public static string GetLocalBundleFileRegex(string extension)
        {
            return @"^(?<baseUri>(?<uriScheme>\w+)://(?<path>.*?" + Regex.Escape(extension) + @"))(/+(?<filePath>[^\?#]*))?([\?#].*)?$";
        }
    }
}
