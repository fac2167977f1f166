/*
 * Five download method values; Unknown, at zero, is any unset field's default.
 */
namespace Portable.Core.Enums
{
    public enum DownloadMethod
    {
        Unknown,
        Any,
        Torrent,
        Web,
        Manual
    }
}
