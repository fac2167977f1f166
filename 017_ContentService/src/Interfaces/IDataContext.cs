using System;
using Client.AppServices.Portable.Interfaces;
using Client.CacheService.Portable.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;

namespace ContentService.Interfaces
{
    /// <summary>
    /// Интерфейс, представляющий контекст базы данных.
    /// </summary>
    public interface IDataContext : IDisposable
    {
        /// <summary>
        /// Schema version stored in the database; WriteCurrentVersion records the version this code
        /// expects.
        /// </summary>
        int GetVersion();

        void WriteCurrentVersion();

        /// <summary>
        /// Возвращает контекст базы данных со смененным владельцем.
        /// </summary>
        /// <param name="owner">Владелец коллекций объектов</param>
        /// <returns>Контекст базы данных со смененным владельцем</returns>
        IDataContext WithOwner(EntityOwner owner);

        /// <summary>
        /// Возвращает таблицу контекстов сессий.
        /// </summary>
        /// <returns>Таблица контекстов сессий</returns>
        IEntityTable<SessionContext> GetSessionsTable();

        /// <summary>
        /// Возвращает таблицу настроек.
        /// </summary>
        /// <returns>Таблица настроек</returns>
        IEntityTable<ServiceSettings> GetSettingsTable();

        /// <summary>
        /// Возвращает таблицу профилей.
        /// </summary>
        /// <returns>Таблица профилей</returns>
        IEntityTable<ProfileItem> GetProfilesTable();
        /// <summary>
        /// Tables for leases, licences, keys, signatures, bundles, files and chat data, all scoped
        /// by the context owner.
        /// </summary>
        IEntityTable<LeaseItem> GetLeasesTable();
        IEntityTable<LeaseLicenseItem> GetLicensesTable();
        IEntityTable<SoftwareKeyItem> GetSoftwareKeysTable();
        IEntityTable<SignatureItem> GetSignaturesTable();
        IEntityTable<BundleItem> GetBundlesTable();
        IEntityTable<StorageFileItem> GetStorageFileTable();
        IEntityTable<ChatChannelItem> GetChatChannelsTable();
        IEntityTable<ChatMessageItem> GetChatChannelMessageTable();
        IEntityTable<ChatChannelTrackingItem> GetChatChannelTrackingTable();
        /// <summary>
        /// Statistics and key-value stores are not entity tables and have their own interfaces.
        /// </summary>
        IStatisticsCache GetStatisticsCacheTable();
        IKeyValueStorage GetKeyValueTable();
    }
}
