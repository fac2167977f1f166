/*
 * Implements IResourceDataProvider so that every request, for any URI, completes with a
 * ResourceResult whose status is NotFound. The remote-stream request is routed through the stream
 * method, so all five methods end in the same result factory.
 */
using System;
using System.Threading.Tasks;

namespace Client.Windows.Common.DataProviders
{
    class AllNotFoundDataProvider : IResourceDataProvider
    {
        public Task<ResourceResult> GetResourceInfo(Uri resourceUri)
        {
            return GetResult();
        }

        public Task<ResourceResult> GetResourceData(Uri resourceUri)
        {
            return GetResult();
        }

        public Task<ResourceResult> GetResourceStream(Uri resourceUri)
        {
            return GetResult();
        }

        public Task<ResourceResult> GetResourceRemoteStream(Uri resourceUri)
        {
            return GetResourceStream(resourceUri);
        }

        public Task<ResourceResult> GetResourceStreamRange(Uri resourceUri, long @from, long to)
        {
            return GetResult();
        }

        private Task<ResourceResult> GetResult()
        {
            // StartNew builds the result on a thread pool task, so each call yields a new result
            // object.
            return Task.Factory.StartNew(() => new ResourceResult
            {
                Status = ResourceResultStatus.NotFound
            });
        }
    }
}
