/*
 * Declares the event surface of the content-service notification monitor: one event per kind of
 * change, grouped by the object changed, with each group sharing one event-args type. Start begins
 * monitoring for the given account id and Stop ends it.
 */
using System;

namespace Client.Windows.Common.ContentService
{
    /// <summary>
    /// The content service's SignalR notifications for one account, as .NET events.
    /// </summary>
    public interface IContentServiceEventMonitor
    {
        /// <summary>
        /// Download errors and cover updates each have a single event rather than added and removed
        /// pairs.
        /// </summary>
        event EventHandler<DownloadErrorEventArgs> DownloadError;
        event EventHandler<CoverUpdatedEventArgs> CoverUpdated;

        event EventHandler<KeyChangedEventArgs> KeyAdded;
        event EventHandler<KeyChangedEventArgs> KeyRemoved;

        event EventHandler<LeaseChangedEventArgs> LeaseAdded;
        event EventHandler<LeaseChangedEventArgs> LeaseRemoved;
        event EventHandler<LeaseChangedEventArgs> LeaseChanged;

        event EventHandler<BundleChangedEventArgs> BundleAdded;
        event EventHandler<BundleChangedEventArgs> BundleChanged;
        event EventHandler<BundleChangedEventArgs> BundleRemoved;

        event EventHandler<SignatureChangedEventArgs> SignatureAdded;
        event EventHandler<SignatureChangedEventArgs> SignatureRemoved;

        event EventHandler<LicenseChangedEventArgs> LicenseAdded;
        event EventHandler<LicenseChangedEventArgs> LicenseRemoved;

        event EventHandler<ChatMessagesChangedEventArgs> ChatMessagesAdded;
        event EventHandler<ChatMessagesChangedEventArgs> ChatMessagesChanged;
        event EventHandler<ChatMessagesChangedEventArgs> ChatMessagesRemoved;

        /// <summary>
        /// The only event with plain EventArgs; it carries no data.
        /// </summary>
        event EventHandler ServicePong;

        void Start(string accountId);

        void Stop();
    }
}
