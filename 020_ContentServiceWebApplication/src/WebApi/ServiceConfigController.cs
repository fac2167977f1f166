/*
 * Exposes three service settings, proxy, download config and cache server, as a read and a write
 * action on the service's Config object. Each pair shares one ActionName, and Web API picks the
 * action by verb. Each write rejects a null body with 400 and a packed reason, then stores the
 * value and reads it back. The client therefore receives what the service holds after the write,
 * not the body it sent. Only the proxy and download writes carry AuthorizedUser.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using ContentService.AppMetrics;
using ContentService.Exceptions;
using ContentService.WebApplication.WebApi.Tags;
using Portable.Core.Models;

namespace ContentService.WebApplication.WebApi
{
    public class ServiceConfigController : ApiController
    {
        /// <summary>
        /// The Get prefix makes this the GET handler for "proxy", and PostProxyConfig is the POST
        /// handler.
        /// </summary>
        [ActionName("proxy")]
        public async Task<ProxyConfig> GetProxyConfig()
        {
            MetricsAggregator.Increment("Controller: Get Proxy");

            ProxyConfig config = await WebServer.GetServiceReference(this).Config.GetProxy();
            return config;
        }

        [AuthorizedUser]
        [ActionName("proxy")]
        public async Task<ProxyConfig> PostProxyConfig([FromBody] ProxyConfig config)
        {
            MetricsAggregator.Increment("Controller: Config Proxy");

            // A body that is missing or cannot be bound arrives as null and is refused before the
            // service is touched.
            if (config == null)
            {
                throw new HttpResponseException(
                    new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        ReasonPhrase = (new BadRequestContentServiceException("Config is an empty")).CreatePackedServerMessage()
                    });
            }

            PelmeMex service = WebServer.GetServiceReference(this);
            await service.Config.SetProxy(config);

            // The value is read back rather than echoed, so the response shows whatever the
            // service stored or normalised.
            ProxyConfig result = await service.Config.GetProxy();
            return result;
        }

        [ActionName("wget")]
        public async Task<DownloadConfig> GetDownloadConfig()
        {
            MetricsAggregator.Increment("Controller: Get Download Config");

            DownloadConfig config = await WebServer.GetServiceReference(this).Config.GetDownloadConfig(); 
            return config;
        }

        /// <summary>
        /// The name has no verb prefix and there is no verb attribute, so Web API's default makes
        /// this a POST action.
        /// </summary>
        [AuthorizedUser]
        [ActionName("wget")]
        public async Task<DownloadConfig> SetDownloadMethod([FromBody] DownloadConfig method)
        {
            MetricsAggregator.Increment("Controller: Set Download Config");

            if (method == null)
            {
                throw new HttpResponseException(
                    new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        ReasonPhrase = (new BadRequestContentServiceException("method is an empty")).CreatePackedServerMessage()
                    });
            }

            // This runs only after the null check, since reading method.Method on a null body
            // would throw. An explicit Unknown method is rejected with its own reason.
            if (method.Method == global::Portable.Core.Enums.DownloadMethod.Unknown)
            {
                throw new HttpResponseException(
                    new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        ReasonPhrase = (new BadRequestContentServiceException("method is an unknown")).CreatePackedServerMessage()
                    });
            }

            PelmeMex service = WebServer.GetServiceReference(this);
            // The setter is awaited before the read-back, so the returned config already includes
            // this write.
            await service.Config.SetDownloadConfig(method);

            DownloadConfig result = await service.Config.GetDownloadConfig();
            return result;
        }

        [ActionName("cache_server")]
        public async Task<CacheServerConfig> GetCacheServerConfig()
        {
            MetricsAggregator.Increment("Controller: Get Cache Server Config");

            CacheServerConfig cacheServer = await WebServer.GetServiceReference(this).Config.GetCacheServer();
            return cacheServer;
        }

        /// <summary>
        /// Like SetDownloadMethod, this has no verb prefix, so it defaults to POST. Unlike the
        /// other two writes it has no AuthorizedUser attribute.
        /// </summary>
        [ActionName("cache_server")]
        public async Task<CacheServerConfig> SetCacheServerConfig([FromBody] CacheServerConfig cacheServer)
        {
            MetricsAggregator.Increment("Controller: Set Cache Server Config");

            if (cacheServer == null)
            {
                throw new HttpResponseException(
                    new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        ReasonPhrase = (new BadRequestContentServiceException("cache server must be specified")).CreatePackedServerMessage()
                    });
            }

            PelmeMex service = WebServer.GetServiceReference(this);
            await service.Config.SetCacheServer(cacheServer);

            // The value is re-read from the service, as in the other writes.
            CacheServerConfig result = await service.Config.GetCacheServer();
            return result;
        }
    }
}
