/*
 * String keys naming the bundle, HTTP and file provider kinds.
 */
namespace Client.Core.Portable.Enums
{
    public static class ContentProviderType
    {
        public const string Bundle = "bundle";

        public const string Http = "http";

        public const string File = "file";
    }
}
