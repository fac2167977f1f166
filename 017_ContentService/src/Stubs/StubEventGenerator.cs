/*
 * Implements the content-service event generator with empty methods, so code wired to it can raise
 * lease, license, signature, bundle, software-key, channel, message, cover, download-error and
 * pong events without any effect.
 */
using DalraRex;
using ContentService.Interfaces;
using ContentService.Portable.Interfaces;

namespace ContentService.Stubs
{
    internal class StubEventGenerator : IContentServiceEventGenerator
    {
        /// <summary>
        /// Lease events ignore both the account id and the lease array, so null or empty arrays
        /// cause nothing.
        /// </summary>
        public void Rise_LeaseAdded(string accountId, Lease[] leases)
        {
        }

        public void Rise_LeaseChanged(string accountId, Lease[] leases)
        {
        }

        public void Rise_LeaseRemoved(string accountId, Lease[] leases)
        {
        }

        /// <summary>
        /// The license body bytes are neither read nor kept.
        /// </summary>
        public void Rise_LicenseAdded(string accountId, string leaseId, string catalogId, string keyNumber, byte[] body)
        {
        }

        public void Rise_LicenseRemoved(string accountId, string leaseId, string catalogId, string keyNumber)
        {
        }

        /// <summary>
        /// Signature bodies are discarded the same way as license bodies.
        /// </summary>
        public void Rise_SignatureAdded(string catalogId, string bundleId, string keyNumber, byte[] body)
        {
        }

        public void Rise_SignatureRemoved(string catalogId, string bundleId, string keyNumber)
        {
        }

        /// <summary>
        /// Bundle notifications do not look at the bundle at all.
        /// </summary>
        public void Rise_BundleAdded(Bundle version)
        {
        }

        public void Rise_BundleRemoved(Bundle version)
        {
        }

        public void Rise_BundleChanged(Bundle version)
        {
        }

        public void Rise_SoftwareKeyAdded(string accountId, string keyNumber)
        {
        }

        public void Rise_SoftwareKeyChanged(string accountId, string keyNumber)
        {
        }

        public void Rise_SoftwareKeyRemoved(string accountId, string keyNumber)
        {
        }

        /// <summary>
        /// Channel events accept any array, including null, because nothing reads it.
        /// </summary>
        public void Rise_ChannelsAdded(string accountId, Channel[] channels)
        {
        }

        public void Rise_ChannelsChanged(string accountId, Channel[] channels)
        {
        }

        public void Rise_ChannelsRemoved(string argsAccountId, Channel[] channels)
        {
        }

        /// <summary>
        /// Message events discard their messages without inspecting them.
        /// </summary>
        public void Rise_MessagesAdded(string accountId, ChannelMessage[] messages)
        {
        }

        public void Rise_MessagesRemoved(string accountId, ChannelMessage[] messages)
        {
        }

        public void Rise_MessagesChanged(string accountId, ChannelMessage[] messages)
        {
        }

        public void Rise_CoverUpdated(string catalogId)
        {
        }

        /// <summary>
        /// Download errors are not logged here; the message is dropped.
        /// </summary>
        public void Rise_DownloadError(string catalogId, string message)
        {
        }

        /// <summary>
        /// A pong produces no reply and no side effect.
        /// </summary>
        public void Rise_Pong()
        {
        }
    }
}
