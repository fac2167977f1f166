/*
 * Hands out data providers: one shared provider over the unscoped data context, and one cached
 * provider per profile whose context is scoped to that profile's account as owner. Every provider
 * is built from the path builder, file storage and event generator reference given to the
 * constructor.
 */
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ContentService.Service
{
    class DataProviderCoordinator : IDataProviderCoordinator
    {
        private readonly IDataContext _dataContext;
        private readonly IServicePathBuilder _pathBuilder;
        private readonly IFilesStorage _fileStorage;
        private IDataProvider _allDataProvider;
        private EventGeneratorRef _egref;
        private readonly IDictionary<string, IDataProvider> _providers = new Dictionary<string, IDataProvider>();
        /// <summary>
        /// Static, so this one lock serializes cache access across every coordinator instance, even
        /// though each instance has its own dictionary.
        /// </summary>
        private static readonly object _plock = new object();

        public DataProviderCoordinator(IDataContext dataContext, IServicePathBuilder pathBuilder, IFilesStorage fileStorage, EventGeneratorRef egref)
        {
            _dataContext = dataContext;
            _pathBuilder = pathBuilder;
            _fileStorage = fileStorage;
            _egref = egref;
            _allDataProvider = new DefaultDataProvider(_dataContext, _pathBuilder, _fileStorage, _egref);
        }

        public IDataProvider All
        {
            get { return _allDataProvider; }
        }

        /// <summary>
        /// Runs synchronously despite being async. The cache is keyed by profile Id, not AccountId,
        /// so two profiles with the same account get separate providers. Entries are never removed,
        /// so a provider lives as long as the coordinator.
        /// </summary>
        public async Task<IDataProvider> GetOwnedBy(ProfileItem profile)
        {
            lock (_plock)
            {
                if (!_providers.ContainsKey(profile.Id))
                {
                    _providers[profile.Id] = new DefaultDataProvider(_dataContext.WithOwner((EntityOwner)profile.AccountId), _pathBuilder, _fileStorage, _egref);
                }
                return _providers[profile.Id];
            }
        }
    }
}
