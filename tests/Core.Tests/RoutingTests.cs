/*
 * Checks the URLs that ObbetroApiRouting builds for client leases and chat channel messages
 * against the configured hosts.
 */
using System;
using PelmeMex;
using Xunit;

namespace Core.Tests
{
    public class RoutingTests
    {
        private readonly ObbetroApiRouting _router = new ObbetroApiRouting();

        [Fact]
        public void LeaseRouteCarriesIdThenExtends()
        {
            Assert.Equal("http://ds.content.example/api/client/leases/L1?extend=catalog,keys", _router.ClientLease("L1"));
            Assert.Equal("http://ds.content.example/api/client/leases/L1/bind", _router.Bind("L1"));
        }

        [Fact]
        public void ChannelMessagesRouteJoinsFilters()
        {
            var since = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            // Filters are joined with a comma, and the time is written as UTC ISO 8601 ending in
            // Z; with no channel and no time the route has no query. The cast picks the nullable
            // DateTime overload.
            Assert.Equal("http://social.content.example/api/channelMessages?filter=channel(\"c1\",equals),updatedAt(\"2020-01-02T03:04:05Z\",greater)",
                _router.ChannelMessages("c1", since));
            Assert.Equal("http://social.content.example/api/channelMessages", _router.ChannelMessages(null, (DateTime?)null));
        }
    }
}
