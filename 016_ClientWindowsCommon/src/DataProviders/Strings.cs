namespace Client.Windows.Common.DataProviders
{
    public static class Strings
    {
        /// <summary>
        /// Scheme of the application's own resources (DataProviderService maps it to ObbetroDataProvider).
        /// </summary>
        public const string ResourceSchemeName = "lordarel";
    }
}
