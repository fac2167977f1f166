/*
 * Fetches catalog bundle data over the REST service injected through the constructor. Single-item
 * and list reads pass a route template and an anonymous object whose property names match its
 * placeholders to the service's Url, then issue a GET. Batch lookups instead POST a request object
 * to a fixed path. Info and signature calls return raw bytes rather than deserialized models.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalraRex;
using Client.DataProviders.Portable.Interfaces;
using Client.REST.Interfaces;
using Portable.Core.Models;

namespace Client.DataProviders.Portable.Classes.RestApi
{
    public class RestApiBundleProvider: IBundleProvider
    {
        private readonly IRestService _restApi;

        public RestApiBundleProvider(IRestService restApi)
        {
            _restApi = restApi;
        }

        public async Task<byte[]> GetInfo(string catalogId, string bundleId)
        {
            return await _restApi.GetBytes(_restApi.Url("api/catalog/{catalogId}/bundles/{bundleId}/info", new { catalogId, bundleId }));
        }

        public async Task<IEnumerable<Bundle>> Get(string catalogId)
        {
            return await _restApi.Get<IEnumerable<Bundle>>(_restApi.Url("api/catalog/{catalogId}/bundles", new { catalogId }));
        }

        public async Task<Bundle> Get(string catalogId, string bundleId)
        {
            return await _restApi.Get<Bundle>(_restApi.Url("api/catalog/{catalogId}/bundles/{bundleId}", new { catalogId, bundleId }));
        }

        public async Task<Bundle> GetLatest(string catalogId)
        {
            // The literal segment "latest" stands where a bundle id would go, so the service picks
            // the bundle rather than the caller.
            return await _restApi.Get<Bundle>(_restApi.Url("api/catalog/{catalogId}/bundles/latest", new { catalogId }));
        }

        public async Task<byte[]> GetSignature(string catalogId, string bundleId, string keyNumber)
        {
            return await _restApi.GetBytes(_restApi.Url("api/catalog/{catalogId}/bundles/{bundleId}/signature/{keyNumber}", new { catalogId, bundleId, keyNumber }));
        }

        public async Task<Bundle[]> GetAvailableBundles(string[] catalogs)
        {
            // All catalog ids travel in one POST body instead of one GET per catalog, and the
            // array is passed on exactly as given.
            var r = new PostBundlesBatchRequest { CatalogIds = catalogs };
            return await _restApi.Post<Bundle[]>("api/available_bundles", r);
        }

        public async Task<SignatureInfo[]> GetAvailableSignatures(string[] bundlesIds)
        {
            var r = new PostSignaturesBatchRequest { BundleIds = bundlesIds };
            return await _restApi.Post<SignatureInfo[]>("api/available_signatures", r);
        }
    }
}
