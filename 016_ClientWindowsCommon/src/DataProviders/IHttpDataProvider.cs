namespace Client.Windows.Common.DataProviders
{
    public interface IHttpDataProvider : IResourceDataProvider
    {
        /// <summary>
        /// Session cookie value sent with requests to the store site.
        /// </summary>
        string PeltenoSiteSession { get; set; }
    }
}
