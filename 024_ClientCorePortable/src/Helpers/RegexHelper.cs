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

    public static class Regexs
    {
        public static string ServiceBundleFileRegex => RegexHelper.ServiceBundleFileRegex;
    }

    public static class Globals
    {
        public static readonly string[] SupportedBundleExtensions = { UriHelper.LocalBundleExtension, ".obbetro" };

        public const string AppScheme = UriHelper.AppScheme;

        public const string BundleScheme = UriHelper.BundleScheme;
    }

    /// <summary>
    /// MIME types by file extension.
    /// </summary>
    public static class KnownMimeType
    {
        public static string FromPath(string path)
        {
            switch (System.IO.Path.GetExtension(path ?? string.Empty).ToLowerInvariant())
            {
                case ".htm":
                case ".html": return "text/html";
                case ".xhtml": return "application/xhtml+xml";
                case ".css": return "text/css";
                case ".js": return "application/javascript";
                case ".json": return "application/json";
                case ".xml": return "application/xml";
                case ".txt": return "text/plain";
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".svg": return "image/svg+xml";
                case ".mp3": return "audio/mpeg";
                case ".mp4": return "video/mp4";
                case ".pdf": return "application/pdf";
                case ".epub": return "application/epub+zip";
                case ".pelteno": return AppMimeType.Bundle;
                default: return "application/octet-stream";
            }
        }
    }
}
