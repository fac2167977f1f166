namespace Client.Core.Portable.Helpers
{
    /// <summary>
    /// MIME type reported for bundle content.
    /// </summary>
    public static class AppMimeType
    {
        public const string Bundle = "application/x-pelteno-bundle";
    }
}
