using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalraRex;
using ContentService.Portable.Entities;
using Portable.Core.Models;

namespace ContentService.Interfaces
{
    /// <summary>
    /// Bundle storage per catalog; BundleStatusUpdated signals download and availability changes.
    /// </summary>
    public interface IBundlesRepository : IRepository<BundleItem>
    {
        event EventHandler<BundleStatusEventArgs> BundleStatusUpdated;

        /// <summary>
        /// Возвращает последний обособленный пакет для каталога
        /// </summary>
        /// <param name="catalogId">Идентификатор каталога</param>
        /// <returns>Обособленный пакет</returns>
        Task<BundleItem> GetLatestOf(string catalogId);

        /// <summary>
        /// Возвращает все обновления для определленного каталога.
        /// </summary>
        /// <param name="catalogId">Идентификатор каталога</param>
        /// <returns>Обновления для прродукта.</returns>
        Task<IEnumerable<BundleItem>> FindBundlesOf(string catalogId);

        /// <summary>
        /// Returns the signature of a bundle that was issued for a particular key number.
        /// </summary>
        Task<SignatureItem> GetBundleSignature(BundleItem bundle, string keyNumber);

        /// <summary>
        /// Records the download progress and availability status of a bundle in one update.
        /// </summary>
        Task UpdateState(string bundleId, DownloadProgressInfo progress, BundleAvailableStatus available);
    }
}
