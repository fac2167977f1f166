/*
 * Pushes content-service events to connected browser clients through SignalR. Each method gets the
 * hub context for WebServerEventHub from GlobalHost and then takes one of two paths. Catalog-wide
 * events (download errors, signatures, bundles, covers, pong) go to every connection. Account
 * events are sent only to the connection ids that ConnectionsMapper returns for that account, one
 * call per id. The class keeps no fields of its own, so the SignalR host and the shared
 * ConnectionsMapper singleton are the only state it relies on.
 */
using System;
using Microsoft.AspNet.SignalR;
using ContentService.Portable.Interfaces;
using DalraRex;

namespace ContentService.WebApplication.Events
{
    /// <summary>
    /// Implements IContentServiceEventGenerator by turning each Rise_ call into a dynamic
    /// client-method call. The client method name comes from the call expression at runtime, so
    /// renaming a call here silently changes what the browser must handle.
    /// </summary>
    internal class WebServerEventGenerator : IContentServiceEventGenerator
    {
        /// <summary>
        /// Broadcasts to all connections, not only the account that started the download, because
        /// only a catalog id and message are passed.
        /// </summary>
        public void Rise_DownloadError(string catalogId, string message)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();
            context.Clients.All.DownloadError(catalogId, message);
        }

        /// <summary>
        /// Sends the whole lease array in one call per connection, so a client with two open
        /// connections for the account receives it twice, once on each.
        /// </summary>
        public void Rise_LeaseAdded(string accountId, Lease[] leases)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();

            // The account's connections are looked up on every call rather than cached, so a
            // connection registered after one event still receives the next one; if the lookup
            // yields no ids, the loop sends nothing.
            var connectId = ConnectionsMapper.Instance.GetClientConnections(accountId);
            foreach (var cid in connectId)
            {
                context.Clients.Client(cid).LeaseAdded(leases);
            }
        }

        public void Rise_LeaseChanged(string accountId, Lease[] leases)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();

            var connectId = ConnectionsMapper.Instance.GetClientConnections(accountId);
            foreach (var cid in connectId)
            {
                context.Clients.Client(cid).LeaseChanged(leases);
            }
        }

        public void Rise_LeaseRemoved(string accountId, Lease[] leases)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();

            var connectId = ConnectionsMapper.Instance.GetClientConnections(accountId);
            foreach (var cid in connectId)
            {
                context.Clients.Client(cid).LeaseRemoved(leases);
            }
        }

        /// <summary>
        /// The license body bytes go to each of the account's connections unchanged, along with the
        /// lease, catalog and key identifiers.
        /// </summary>
        public void Rise_LicenseAdded(string accountId, string leaseId, string catalogId, string keyNumber, byte[] body)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();

            var connectId = ConnectionsMapper.Instance.GetClientConnections(accountId);
            foreach (var cid in connectId)
            {
                context.Clients.Client(cid).LicenseAdded(leaseId, catalogId, keyNumber, body);
            }
        }

        /// <summary>
        /// Same per-account fan-out as Rise_LicenseAdded, but without the body, since removal only
        /// needs the identifiers.
        /// </summary>
        public void Rise_LicenseRemoved(string accountId, string leaseId, string catalogId, string keyNumber)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();

            var connectId = ConnectionsMapper.Instance.GetClientConnections(accountId);
            foreach (var cid in connectId)
            {
                context.Clients.Client(cid).LicenseRemoved(leaseId, catalogId, keyNumber);
            }
        }

        /// <summary>
        /// Unlike license events, signature events carry no account id, so every connected client
        /// receives the body bytes.
        /// </summary>
        public void Rise_SignatureAdded(string catalogId, string bundleId, string keyNumber, byte[] body)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();
            context.Clients.All.SignatureAdded(catalogId, bundleId, keyNumber, body);
        }

        public void Rise_SignatureRemoved(string catalogId, string bundleId, string keyNumber)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();
            context.Clients.All.SignatureRemoved(catalogId, bundleId, keyNumber);
        }

        /// <summary>
        /// Bundle add, remove and change all broadcast the Bundle object to every connection, and
        /// SignalR serializes it for the client.
        /// </summary>
        public void Rise_BundleAdded(Bundle bundle)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();
            context.Clients.All.BundleAdded(bundle);
        }

        public void Rise_BundleRemoved(Bundle bundle)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();
            context.Clients.All.BundleRemoved(bundle);
        }

        public void Rise_BundleChanged(Bundle bundle)
        {
            // If FloodGuard.Disallow returns true for the "BundleChanged" key with a 200 ms
            // window, the method returns before the hub context is even fetched, so that change
            // never reaches clients. The key is fixed, not per bundle, so a throttled change to
            // one bundle can suppress a change to a different bundle. No other event here goes
            // through this check.
            if (FloodGuard.Disallow("BundleChanged", TimeSpan.FromMilliseconds(200)))
                return;

            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();
            context.Clients.All.BundleChanged(bundle);
        }

        /// <summary>
        /// Software key events pass only the key number to the account's connections, and the
        /// client is expected to fetch any details itself.
        /// </summary>
        public void Rise_SoftwareKeyAdded(string accountId, string number)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();

            var connectId = ConnectionsMapper.Instance.GetClientConnections(accountId);
            foreach (var cid in connectId)
            {
                context.Clients.Client(cid).SoftwareKeyAdded(number);
            }
        }

        public void Rise_SoftwareKeyChanged(string accountId, string number)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();

            var connectId = ConnectionsMapper.Instance.GetClientConnections(accountId);
            foreach (var cid in connectId)
            {
                context.Clients.Client(cid).SoftwareKeyChanged(number);
            }
        }

        public void Rise_SoftwareKeyRemoved(string accountId, string number)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();

            var connectId = ConnectionsMapper.Instance.GetClientConnections(accountId);
            foreach (var cid in connectId)
            {
                context.Clients.Client(cid).SoftwareKeyRemoved(number);
            }
        }

        /// <summary>
        /// Channel events are exposed here as ChannelsAdded/Removed/Changed, but the client methods
        /// are named with a "Chat" prefix, so the browser must register ChatChannelsAdded and the
        /// related names.
        /// </summary>
        public void Rise_ChannelsAdded(string accountId, Channel[] channels)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();

            var connectId = ConnectionsMapper.Instance.GetClientConnections(accountId);
            foreach (var cid in connectId)
            {
                context.Clients.Client(cid).ChatChannelsAdded(channels);
            }
        }

        public void Rise_ChannelsRemoved(string accountId, Channel[] channels)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();

            var connectId = ConnectionsMapper.Instance.GetClientConnections(accountId);
            foreach (var cid in connectId)
            {
                context.Clients.Client(cid).ChatChannelsRemoved(channels);
            }
        }

        public void Rise_ChannelsChanged(string accountId, Channel[] channels)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();

            var connectId = ConnectionsMapper.Instance.GetClientConnections(accountId);
            foreach (var cid in connectId)
            {
                context.Clients.Client(cid).ChatChannelsChanged(channels);
            }
        }

        /// <summary>
        /// Message events follow the same per-account pattern, again sent under "Chat"-prefixed
        /// client method names.
        /// </summary>
        public void Rise_MessagesAdded(string accountId, ChannelMessage[] messages)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();

            var connectId = ConnectionsMapper.Instance.GetClientConnections(accountId);
            foreach (var cid in connectId)
            {
                context.Clients.Client(cid).ChatMessagesAdded(messages);
            }
        }

        public void Rise_MessagesRemoved(string accountId, ChannelMessage[] messages)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();

            var connectId = ConnectionsMapper.Instance.GetClientConnections(accountId);
            foreach (var cid in connectId)
            {
                context.Clients.Client(cid).ChatMessagesRemoved(messages);
            }
        }

        public void Rise_MessagesChanged(string accountId, ChannelMessage[] messages)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();

            var connectId = ConnectionsMapper.Instance.GetClientConnections(accountId);
            foreach (var cid in connectId)
            {
                // SignalR dispatches dynamic calls by this exact name, the client's "ChatMessagesChanged".
                context.Clients.Client(cid).ChatMessagesChanged(messages);
            }
        }

        /// <summary>
        /// Only the catalog id is broadcast, which tells every client that the cover for that
        /// catalog has changed.
        /// </summary>
        public void Rise_CoverUpdated(string catalogId)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();
            context.Clients.All.CoverUpdated(catalogId);
        }

        /// <summary>
        /// Broadcasts a Pong with no arguments to every connection, not just the one that sent a
        /// ping, because no connection id is available here.
        /// </summary>
        public void Rise_Pong()
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<WebServerEventHub>();
            context.Clients.All.Pong();
        }
    }
}
