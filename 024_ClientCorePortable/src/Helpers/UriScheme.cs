namespace Client.Core.Portable.Helpers
{
    /// <summary>
    /// These values differ from UriHelper's schemes ("lordarel", "aggbundle"), so the two sets of
    /// constants cannot be swapped for one another.
    /// </summary>
    public static class UriScheme
    {
        /// <summary>
        /// Application uri scheme.
        /// </summary>
        public const string App = "agg";

        /// <summary>
        /// Bundle uri scheme.
        /// </summary>
        public const string Bundle = "bundle";

        /// <summary>
        /// File uri scheme.
        /// </summary>
        public const string File = "file";

        /// <summary>
        /// Http uri scheme.
        /// </summary>
        public const string Http = "http";

        /// <summary>
        /// Https uri scheme.
        /// </summary>
        public const string Https = "https";

        /// <summary>
        /// Ftp uri scheme.
        /// </summary>
        public const string Ftp = "ftp";
    }
}
