using System;
using System.Threading.Tasks;

namespace Client.Windows.Common.DataProviders
{
    /// <summary>
    /// Answers a resource address with its info, its bytes, a stream or a byte range of it.
    /// </summary>
    public interface IResourceDataProvider
    {
        Task<ResourceResult> GetResourceInfo(Uri resourceUri);

        Task<ResourceResult> GetResourceData(Uri resourceUri);

        Task<ResourceResult> GetResourceStream(Uri resourceUri);

        Task<ResourceResult> GetResourceRemoteStream(Uri resourceUri);

        Task<ResourceResult> GetResourceStreamRange(Uri resourceUri, long from, long to);
    }
}
