/*
 * Declares reading and writing of proxy settings and of cache server configuration. Each setter
 * returns an object of the same type its matching getter returns.
 */
using System.Threading.Tasks;
using Portable.Core.Models;

namespace Client.DataProviders.Portable.Interfaces
{
    public interface IServiceConfigurationProvider
    {
        Task<ProxySettings> GetProxy();
        
        Task<ProxySettings> SetProxy(ProxyType type, string hostname, int port, string login, string password);

        Task<CacheServerConfig> GetCacheServer();

        Task<CacheServerConfig> SetCacheServer(CacheServerConfig cacheServer);
    }
}
