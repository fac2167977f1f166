/*
 * Creates the repositories over one data context, plus a resource storage that works on paths and
 * files. It forwards the lease, bundle-status, chat-channel and chat-message events to the clients
 * through the shared event-generator holder. Each forwarding handler reads the generator from the
 * holder when the event fires, so a generator set after construction still receives these events.
 */
using System.Linq;
using DalraRex;
using Client.AppServices.Portable.Interfaces;
using Client.CacheService.Portable.Interfaces;
using ContentService.Data;
using ContentService.Interfaces;
using ContentService.Portable.Interfaces;

namespace ContentService.Service
{
    /// <summary>
    /// The repositories over one data context (all accounts, or one account's) and the resource storage.
    /// </summary>
    internal class DefaultDataProvider : IDataProvider
    {
        /// <summary>
        /// Kept only for the two table getters at the end.
        /// </summary>
        private readonly IDataContext _dataContext;
        private readonly EventGeneratorRef _egref;

        public DefaultDataProvider(IDataContext dataContext, IServicePathBuilder pathBuilder, IFilesStorage filesStorage, EventGeneratorRef egref)
        {
            _dataContext = dataContext;
            _egref = egref;

            Profiles = new ProfilesRepository(dataContext);
            Leases = new LeasesRepository(dataContext);
            Catalog = new CatalogRepository(dataContext);
            SoftwareKeys = new SoftwareKeyRepository(dataContext);
            Licenses = new LicensesRepository(dataContext);
            Bundles = new BundlesRepository(dataContext);
            Signatures = new SignaturesRepository(dataContext);
            Files = new StorageFileRepository(dataContext);
            ChatChannels = new ChatChannelsRepository(dataContext);
            ChatChannelsTracking = new ChatChannelTrackingRepository(dataContext);
            ChatMessages = new ChatMessagesRepository(dataContext);
            Storage = new ResourceStorage(pathBuilder, filesStorage);

            // The repositories' changes go to the connected clients.
            Leases.LeaseAdded += (s, e) => _egref.EventGenerator.Rise_LeaseAdded(e.AccountId, e.Leases);
            // Change events carry old and new pairs. Only the new values, cast to Lease, are sent
            // to the clients.
            Leases.LeaseChanged += (s, e) => _egref.EventGenerator.Rise_LeaseChanged(e.AccountId, e.Changed.Select(c => (Lease)c.New).ToArray());
            Leases.LeaseRemoved += (s, e) => _egref.EventGenerator.Rise_LeaseRemoved(e.AccountId, e.Leases);
            // Bundle status changes are forwarded without an account id, unlike the other events.
            Bundles.BundleStatusUpdated += (s, e) => _egref.EventGenerator.Rise_BundleChanged(e.Bundle);
            ChatChannels.ChannelsAdded += (s, e) => _egref.EventGenerator.Rise_ChannelsAdded(e.AccountId, e.Items);
            ChatChannels.ChannelsChanged += (s, e) => _egref.EventGenerator.Rise_ChannelsChanged(e.AccountId, e.Items);
            ChatChannels.ChannelsRemoved += (s, e) => _egref.EventGenerator.Rise_ChannelsRemoved(e.AccountId, e.Items);
            ChatMessages.MessagesAdded += (s, e) => _egref.EventGenerator.Rise_MessagesAdded(e.AccountId, e.Items);
            ChatMessages.MessagesChanged += (s, e) => _egref.EventGenerator.Rise_MessagesChanged(e.AccountId, e.Items);
            ChatMessages.MessagesRemoved += (s, e) => _egref.EventGenerator.Rise_MessagesRemoved(e.AccountId, e.Items);
        }

        public IProfilesRepository Profiles { get; private set; }
        public ILeasesRepository Leases { get; private set; }
        public ICatalogRepository Catalog { get; private set; }
        public ISoftwareKeyRepository SoftwareKeys { get; private set; }
        public ILicensesRepository Licenses { get; private set; }
        public IBundlesRepository Bundles { get; private set; }
        public ISignaturesRepository Signatures { get; private set; }
        public IStorageFileRepository Files { get; private set; }
        public IChatChannelsRepository ChatChannels { get; private set; }
        public IChatChannelsTrackingRepository ChatChannelsTracking { get; private set; }
        public IChatMessagesRepository ChatMessages { get; private set; }
        public IResourceStorage Storage { get; private set; }

        /// <summary>
        /// Each call asks the data context for the table; neither table is held here.
        /// </summary>
        public IStatisticsCache GetStatisticsCache()
        {
            return _dataContext.GetStatisticsCacheTable();
        }

        public IKeyValueStorage GetKeyValueStorage()
        {
            return _dataContext.GetKeyValueTable();
        }
    }
}
