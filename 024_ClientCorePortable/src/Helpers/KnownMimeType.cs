/*
 * Maps a path's extension to a MIME type, comparing extensions case-insensitively and falling back
 * to a generic binary type.
 */
namespace Client.Core.Portable.Helpers
{
    /// <summary>
    /// MIME types by file extension.
    /// </summary>
    public static class KnownMimeType
    {
        public static string FromPath(string path)
        {
            // A null path becomes empty, whose extension is empty, so it falls to the default. For
            // example, Cover.PNG gives .png and image/png.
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
                // This extension maps to the application's own bundle type.
                case ".pelteno": return AppMimeType.Bundle;
                default: return "application/octet-stream";
            }
        }
    }
}
