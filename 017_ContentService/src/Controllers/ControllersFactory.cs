using System.Collections.Concurrent;
using System.Threading.Tasks;
using Client.AppServices.Portable.Classes;
using Client.AppServices.Portable.Interfaces;
using ContentService.Exceptions;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Statistics;

namespace ContentService.Controllers
{
    /// <summary>
    /// Builds the controllers over the service's parts: the account-bound ones over that account's data.
    /// </summary>
    public class ControllersFactory
    {
        private readonly PelmeMex _service;
        /// <summary>
        /// One tracker per account id, kept for the factory's life. A tracker is never removed,
        /// even when its profile is.
        /// </summary>
        private readonly ConcurrentDictionary<string, IContentUsageTracker> _trackers = new ConcurrentDictionary<string, IContentUsageTracker>();

        internal ControllersFactory(PelmeMex service)
        {
            _service = service;
        }

        /// <summary>
        /// Every account-bound controller goes through here, so an unknown account fails with
        /// NotFound before any controller is built.
        /// </summary>
        private async Task<ProfileItem> GetProfileOrDie(string accountId)
        {
            var profile = await _service.Data.All.Profiles.Find(accountId);
            if (profile == null)
            {
                throw new NotFoundContentServiceException("Profile for a id (\"{0}\") could not be found", accountId);
            }
            return profile;
        }

        private async Task<IDataProvider> GetOwnedData(string accountId)
        {
            return await _service.Data.GetOwnedBy(await GetProfileOrDie(accountId));
        }

        public async Task<AuthController> GetAuthController()
        {
            return new AuthController(_service.Data.All.Profiles, _service.Sessions, _service.TokenGenerator);
        }

        public async Task<MaintanceController> GetMaintanceController(string accountId = null)
        {
            // A null accountId gives the leases of all accounts. Any other id is limited to that
            // account's leases and throws NotFound when the account has no profile.
            var leases = accountId == null ? _service.Data.All.Leases : (await GetOwnedData(accountId)).Leases;
            return new MaintanceController(_service.Data.All.Profiles, leases, _service.WorkersPool);
        }

        public async Task<ProfilesController> GetProfilesController()
        {
            return new ProfilesController(_service.Data.All.Profiles, _service.UserInformer, _service.UserInformer);
        }

        public async Task<KeysController> GetKeysController(string accountId)
        {
            var data = await GetOwnedData(accountId);
            return new KeysController(data.SoftwareKeys, data.Storage);
        }

        public async Task<LeasesController> GetLeasesController(string accountId)
        {
            // The profile is read once and used for both the owned data and the client API.
            var profile = await GetProfileOrDie(accountId);
            var data = await _service.Data.GetOwnedBy(profile);
            var api = await _service.ApiProvider.GetClientApi(profile);
            return new LeasesController(data.Leases, data.SoftwareKeys, api, data.Storage);
        }

        public async Task<CatalogController> GetCatalogController()
        {
            return new CatalogController(_service.Data.All.Catalog, _service.Data.All.Storage);
        }

        public async Task<BundlesController> GetBundlesController()
        {
            return new BundlesController(_service.Data.All.Bundles, _service.Data.All.SoftwareKeys, _service.Data.All.Storage, _service.BundleReaders);
        }

        public async Task<ChatChannelController> GetChatChannelControllerAsync(string accountId)
        {
            var data = await GetOwnedData(accountId);
            return new ChatChannelController(data.ChatChannels);
        }

        public async Task<ChatChannelTrackingController> GetChatChannelTrackingControllerAsync(string accountId)
        {
            var data = await GetOwnedData(accountId);
            return new ChatChannelTrackingController(data.ChatChannelsTracking);
        }

        public async Task<ChatMessageController> GetChatChannelMessageControllerAsync(string accountId)
        {
            var data = await GetOwnedData(accountId);
            // The chat API is asked for by the id, not the profile; GetOwnedData has already made
            // the profile check.
            var api = await _service.ApiProvider.GetChatApi(accountId);
            return new ChatMessageController(api, data.ChatMessages, accountId, data.ChatChannels, data.ChatMessages, data.ChatChannelsTracking);
        }

        /// <summary>
        /// One usage tracker per account, so a start and its stop meet on the same tracker.
        /// </summary>
        public async Task<StatCatalogUsageController> GetCatalogUsageController(string accountId)
        {
            IContentUsageTracker tracker;
            // The profile is looked up only on a miss, so a cached tracker is returned without
            // checking that the account still exists.
            if (!_trackers.TryGetValue(accountId, out tracker))
            {
                var profile = await GetProfileOrDie(accountId);
                var api = await _service.ApiProvider.GetClientApi(profile);
                var logger = new StatisticsLogger();
                var cache = _service.Data.All.GetStatisticsCache();
                var processor = new StatisticsProcessor(new StatisticsServiceClient(api), cache, logger);
                // Two first calls for one account may both build a tracker. GetOrAdd keeps the one
                // stored first and both calls return it; the other is dropped.
                tracker = _trackers.GetOrAdd(accountId, new ContentUsageTracker(logger, processor, cache,
                    new ContentUsagePeriodConverter(profile.ClientId, _service.Data.All.Bundles)));
            }
            return new StatCatalogUsageController(tracker);
        }

        public async Task<StatVendorUsageController> GetVendorUsageController()
        {
            return new StatVendorUsageController(await _service.ApiProvider.GetPublicApi());
        }

        public async Task<TriggersController> GetTriggersController(string accountId)
        {
            var profile = await GetProfileOrDie(accountId);
            var data = await _service.Data.GetOwnedBy(profile);
            var api = await _service.ApiProvider.GetClientApi(profile);
            return new TriggersController(api, data.Leases, profile, _service.Data.All.Profiles);
        }
    }
}
