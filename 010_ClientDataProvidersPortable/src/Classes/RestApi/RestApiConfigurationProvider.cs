/*
 * Reads and writes proxy and cache-server settings over a REST service. Each getter issues a GET
 * and each setter a POST to the same relative path, and the awaited response is handed back to the
 * caller. The injected REST service is the only state held.
 */
using System;
using System.Threading.Tasks;
using Client.DataProviders.Portable.Interfaces;
using Client.REST.Interfaces;
using Portable.Core.Models;
using Portable.Logger.Interfaces;

namespace Client.DataProviders.Portable.Classes.RestApi
{
    public class RestApiConfigurationProvider : IServiceConfigurationProvider
    {
        private readonly IRestService _restApi;
        public RestApiConfigurationProvider(IRestService restApi)
        {
            _restApi = restApi;
        }

        public async Task<ProxySettings> GetProxy()
        {
            // The empty anonymous object gives Url no extra values to add to the path.
            return await _restApi.Get<ProxySettings>(_restApi.Url("api/config/proxy", new { }));
        }

        public async Task<ProxySettings> SetProxy(ProxyType type, string hostname, int port, string username,
            string password)
        {
            // The request body is an anonymous object built from the separate arguments, so its
            // property names set the field names that are sent.
            return await _restApi.Post<ProxySettings>(_restApi.Url("api/config/proxy", new { }),
                new {
					Type= type,
					Hostname=hostname,
					Port=port,
					Username=username,
					Password=password
				});
        }

        public async Task<CacheServerConfig> GetCacheServer()
        {
            return await _restApi.Get<CacheServerConfig>(_restApi.Url("api/config/cache_server", new { }));
        }

		public async Task<CacheServerConfig> SetCacheServer(CacheServerConfig cacheServer)
		{
			// Unlike SetProxy, this posts the caller's config object directly as the body.
			return await _restApi.Post<CacheServerConfig>(_restApi.Url("api/config/cache_server", new { }), cacheServer);
		}
    }
}
