/*
 * Checks that proxy and cache server settings are stored with the service's data and not only in
 * memory.
 */
using System.Threading.Tasks;
using Portable.Core.Models;
using Xunit;

namespace Service.Tests
{
    public class ConfigTests
    {
        [Fact]
        public async Task ProxyAndCacheServerKeepTheirValuesAcrossARestart()
        {
            using (var f = new ServiceFixture())
            {
                await f.Service.Config.SetProxy(new ProxyConfig { Hostname = "127.0.0.1", Port = 3128, Type = ProxyType.Http });
                await f.Service.Config.SetCacheServer(new CacheServerConfig { Address = "127.0.0.1", Port = "8080", Enable = true });

                // Restart disposes the database and builds a new service over the same work dir,
                // so the reads below come from what was saved.
                f.Restart();

                var proxy = await f.Service.Config.GetProxy();
                var cache = await f.Service.Config.GetCacheServer();
                Assert.Equal("127.0.0.1", proxy.Hostname);
                Assert.Equal(3128, proxy.Port);
                Assert.True(cache.Enable);
                Assert.Equal("8080", cache.Port);
            }
        }
    }
}
