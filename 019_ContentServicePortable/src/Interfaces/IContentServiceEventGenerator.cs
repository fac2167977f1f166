/*
 * Callback contract for content-service changes: download errors, leases, licenses, signatures,
 * bundles, software keys, chat channels, messages, covers and a pong reply. Leases, bundles,
 * software keys, channels and messages each have added, changed and removed events.
 */
using DalraRex;
using Portable.Core.Models;

namespace ContentService.Portable.Interfaces
{
    public interface IContentServiceEventGenerator
    {
        void Rise_DownloadError(string catalogId, string message);

        void Rise_LeaseAdded(string accountId, Lease[] leases);

        void Rise_LeaseChanged(string accountId, Lease[] leases);

        void Rise_LeaseRemoved(string accountId, Lease[] leases);

        /// <summary>
        /// Only the added events for licenses and signatures carry the body bytes; removals
        /// identify the item by ids alone.
        /// </summary>
        void Rise_LicenseAdded(string accountId, string leaseId, string catalogId, string keyNumber, byte[] body);

        void Rise_LicenseRemoved(string accountId, string leaseId, string catalogId, string keyNumber);

        void Rise_SignatureAdded(string catalogId, string bundleId, string keyNumber, byte[] body);

        void Rise_SignatureRemoved(string catalogId, string bundleId, string keyNumber);

        /// <summary>
        /// Bundle events pass the whole Bundle rather than its ids.
        /// </summary>
        void Rise_BundleAdded(Bundle version);

        void Rise_BundleRemoved(Bundle version);

        void Rise_BundleChanged(Bundle version);

        void Rise_SoftwareKeyAdded(string accountId, string keyNumber);
        
        void Rise_SoftwareKeyChanged(string accountId, string keyNumber);

        void Rise_SoftwareKeyRemoved(string accountId, string keyNumber);

        void Rise_ChannelsAdded(string accountId, Channel[] channels);

        void Rise_ChannelsChanged(string accountId, Channel[] channels);

        void Rise_ChannelsRemoved(string accountId, Channel[] channels);

        void Rise_MessagesAdded(string accountId, ChannelMessage[] messages);

        void Rise_MessagesRemoved(string accountId, ChannelMessage[] messages);

        void Rise_MessagesChanged(string accountId, ChannelMessage[] messages);

        void Rise_CoverUpdated(string catalogId);

        void Rise_Pong();
    }
}
