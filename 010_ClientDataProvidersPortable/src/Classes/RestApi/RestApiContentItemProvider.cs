/*
 * Reads catalog data through the injected REST service. A catalog ID is filled into a route
 * template, and the cover's URL is mapped for callers. Cover existence is checked with a HEAD
 * request against that same mapped URL.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using DalraRex;
using Client.DataProviders.Portable.Interfaces;
using Client.REST.Interfaces;

namespace Client.DataProviders.Portable.Classes.RestApi
{
    public class RestApiContentItemProvider : IContentItemProvider
    {
        private readonly IRestService _restApi;
        public RestApiContentItemProvider(IRestService restApi)
        {
            _restApi = restApi;
        }

        public virtual async Task<IEnumerable<Catalog>> Get()
        {
            return await _restApi.Get<List<Catalog>>("api/catalog");
        }
        public virtual async Task<Catalog> Get(string catalogId)
        {
            // The anonymous object supplies the value for the {catalogId} placeholder.
            return await _restApi.Get<Catalog>(_restApi.Url("api/catalog/{catalogId}", new { catalogId }));
        }
        public async Task<string> GetCoverUrl(string catalogId)
        {
            var url = _restApi.Url("api/catalog/{catalogId}/cover", new {catalogId});
            return _restApi.MapUrl(url);
        }

        public async Task<bool> CoverExists(string catalogId)
        {
            // Reusing GetCoverUrl means the HEAD check probes exactly the address callers receive.
            var url = await GetCoverUrl(catalogId);
            return await _restApi.Head(url);
        }
    }
}
