/*
 * Gathers the repositories, resource storage, statistics cache and key-value storage that code
 * needs, so one provider can be passed around instead of each store.
 */
using Client.AppServices.Portable.Interfaces;
using Client.CacheService.Portable.Interfaces;
using ContentService.Portable.Entities;

namespace ContentService.Interfaces
{
    /// <summary> 
    /// Интерфейс провайдера источника данных. 
    /// </summary> 
    internal interface IDataProvider
    {
        /// <summary> 
        /// Возвращает репозиторий профилей приложения. 
        /// </summary> 
        IProfilesRepository Profiles { get; }
        ILeasesRepository Leases { get; }
        ICatalogRepository Catalog { get; }   
        ISoftwareKeyRepository SoftwareKeys { get; }
        ILicensesRepository Licenses { get; }
        IBundlesRepository Bundles { get; }
        ISignaturesRepository Signatures { get; }
        IStorageFileRepository Files { get; }
        IChatChannelsRepository ChatChannels { get; }
        IChatChannelsTrackingRepository ChatChannelsTracking { get; }
        IChatMessagesRepository ChatMessages { get; }
        IResourceStorage Storage { get; }
        /// <summary>
        /// The two caches are obtained through method calls, unlike the repositories and storage,
        /// which are properties.
        /// </summary>
        IStatisticsCache GetStatisticsCache();
        IKeyValueStorage GetKeyValueStorage();
    }
}
