using System;
using System.Threading.Tasks;

namespace Client.Windows.Common.DataProviders
{
    /// <summary>
    /// Provider of the application's own scheme (catalog items served by the content service).
    /// </summary>
    public interface IObbetroDataProvider : IResourceDataProvider
    {
        Task<BundleInitializationArtifacts> GetBundleArtifacts(string catalogId);

        Task ResetState();

        event EventHandler<BundleInitEventArgs> OnBundleInit;

        event EventHandler<BundleUpdatedEventArgs> OnBundleUpdated;
    }
}
