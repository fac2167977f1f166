using System;
using System.Collections.Generic;

namespace Client.Windows.Common.DataProviders.Helpers
{
    /// <summary>
    /// The MIME type of a file extension (".epub" or "epub"): the application's own bundle kinds,
    /// then the common types of the MediaTypeMap package ("application/octet-stream" when unknown).
    /// </summary>
    public static class MimeTypeMap
    {
        private static readonly IDictionary<string, string> BundleTypes =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { ".obbetro", "application/x-obbetro-zipbundle" },
                { ".pelteno", "application/x-pelteno-zipbundle" },
                { ".epub", "application/epub+zip" }
            };

        public static string GetMimeType(string extension)
        {
            if (extension == null)
                throw new ArgumentNullException(nameof(extension));
            var key = extension.StartsWith(".") ? extension : "." + extension;
            string type;
            return BundleTypes.TryGetValue(key, out type) ? type : MimeTypes.MimeTypeMap.GetMimeType(key);
        }
    }
}
