/*
 * Event-argument types that carry the payloads of the content service's push notifications to
 * subscribers. ContentServiceEventMonitor builds one per incoming hub message and raises the
 * matching event with it. Each type stores its constructor arguments as given, in properties that
 * outside code can only read. Most use protected setters, so only subclasses can change them; the
 * two chat types have get-only properties fixed at construction. Arrays and byte bodies are kept
 * by reference, so a change to the caller's array shows through the args.
 */
using System;
using DalraRex;

namespace Client.Windows.Common
{
    public class KeyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Number is stored as passed, with no check for null or empty.
        /// </summary>
        public KeyChangedEventArgs(string number)
        {
            Number = number;
        }

        public string Number
        {
            get;
            protected set;
        }
    }

    public class CoverUpdatedEventArgs : EventArgs
    {
        public CoverUpdatedEventArgs(string catalogId)
        {
            CatalogId = catalogId;
        }

        public string CatalogId
        {
            get;
            protected set;
        }
    }

    public class DownloadErrorEventArgs : EventArgs
    {
        public DownloadErrorEventArgs(string catalogId, string message)
        {
            CatalogId = catalogId;
            Message = message;
        }

        public string CatalogId
        {
            get;
            protected set;
        }

        public string Message
        {
            get;
            protected set;
        }
    }

    public class LeaseChangedEventArgs : EventArgs
    {
        public LeaseChangedEventArgs(Lease[] leases)
        {
            Leases = leases;
        }

        public Lease[] Leases
        {
            get;
            protected set;
        }
    }

    public class BundleChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Reads bundle.Catalog.Id during construction, so a null bundle or a bundle with a null
        /// Catalog throws NullReferenceException here. CatalogId is that id as read at this moment,
        /// not a live link to the bundle.
        /// </summary>
        public BundleChangedEventArgs(Bundle bundle)
        {
            CatalogId = bundle.Catalog.Id;
            Bundle = bundle;
        }

        public string CatalogId
        {
            get;
            protected set;
        }

        public Bundle Bundle
        {
            get;
            protected set;
        }
    }

    public class SignatureChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Body is null when the monitor raises SignatureRemoved; only SignatureAdded supplies
        /// bytes.
        /// </summary>
        public SignatureChangedEventArgs(string catalogId, string bundleId, string keyNumber, byte[] body)
        {
            CatalogId = catalogId;
            BundleId = bundleId;
            KeyNumber = keyNumber;
            Body = body;
        }

        public string CatalogId
        {
            get;
            protected set;
        }

        public string BundleId
        {
            get;
            protected set;
        }

        public string KeyNumber
        {
            get;
            protected set;
        }

        public byte[] Body
        {
            get;
            protected set;
        }
    }

    public class LicenseChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Parameter order starts with leaseId, unlike SignatureChangedEventArgs, which starts with
        /// catalogId. All three ids are strings, so the compiler will not catch a swapped
        /// positional argument. Body is null for LicenseRemoved.
        /// </summary>
        public LicenseChangedEventArgs(string leaseId, string catalogId, string keyNumber, byte[] body)
        {
            CatalogId = catalogId;
            LeaseId = leaseId;
            KeyNumber = keyNumber;
            Body = body;
        }

        public string LeaseId
        {
            get;
            protected set;
        }

        public string KeyNumber
        {
            get;
            protected set;
        }

        public byte[] Body
        {
            get;
            protected set;
        }

        public string CatalogId { get; protected set; }
    }

    public class ChatChannelsChangedEventArgs : EventArgs
    {
        public ChatChannelsChangedEventArgs(DalraRex.Channel[] channels)
        {
            this.Channels = channels;
        }

        /// <summary>
        /// Get-only auto-property: assigned once in the constructor and fixed afterwards, even for
        /// subclasses.
        /// </summary>
        public DalraRex.Channel[] Channels { get; }
    }

    public class ChatMessagesChangedEventArgs : EventArgs
    {
        public ChatMessagesChangedEventArgs(ChannelMessage[] messages)
        {
            this.Messages = messages;
        }

        public ChannelMessage[] Messages { get; }
    }
}
