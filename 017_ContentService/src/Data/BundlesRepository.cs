/*
 * Persists bundle records and their download status in the bundles table, and reads bundle
 * signatures from the signatures table. Catalog lookups load every bundle and filter in memory by
 * catalog id. Store keeps the download status already saved for a bundle, so storing fresh bundle
 * metadata does not reset progress. UpdateState is the path that changes that status: it writes a
 * new status object and then raises BundleStatusUpdated with the saved bundle.
 */
using DalraRex;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;
using ContentService.Service.Logger;
using Portable.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ContentService.Data
{
    internal class BundlesRepository : IBundlesRepository
    {
        private readonly IEntityTable<BundleItem> _table;
        private readonly IEntityTable<SignatureItem> _signatures;

        public BundlesRepository(IDataContext dataContext)
        {
            _table = dataContext.GetBundlesTable();
            _signatures = dataContext.GetSignaturesTable();
        }

        public async Task<IEnumerable<BundleItem>> GetAll()
        {
            return await _table.SelectAll();
        }

        public async Task<BundleItem> Find(string bundleId)
        {
            return await _table.Select(bundleId);
        }

        public async Task<BundleItem> GetLatestOf(string catalogId)
        {
            var bundles = await _table.SelectAll();
            // Returns the catalog's bundle with the highest Version, or null when the catalog has
            // none; for example, versions 1, 3 and 2 yield the version 3 bundle.
            return bundles.Where(b => string.Equals(((Bundle)b).Catalog.Id, catalogId))
                          .OrderByDescending(b => ((Bundle)b).Version)
                          .FirstOrDefault();
        }

        public async Task<IEnumerable<BundleItem>> FindBundlesOf(string catalogId)
        {
            var bundles = await _table.SelectAll();
            return bundles.Where(b => string.Equals(((Bundle)b).Catalog.Id, catalogId));
        }

        public async Task Store(BundleItem bundle)
        {
            // The stored record's status replaces whatever status the incoming bundle carries, so
            // a metadata refresh cannot overwrite download progress.
            var existing = await _table.	Select(((ObbetroEntity)bundle).Id);
            if (existing != null)
            {
                ((Bundle)bundle).DownloadStatus = ((Bundle)existing).DownloadStatus;
            }

            // A bundle seen for the first time gets a placeholder status of progress -1, zero
            // bytes and Unknown availability, which later UpdateState calls replace.
            if (((Bundle)bundle).DownloadStatus == null)
            {
                ((Bundle)bundle).DownloadStatus = new BundleDownloadStatus() 
                { 
                    Progress = -1,
                    ReceivedBytes = 0L,
                    TotalBytes = 0L,
                    Available = BundleAvailableStatus.Unknown
                };
            }

            ServiceLog.Debug("Bundle updated: {0} version {1}", ((ObbetroEntity)bundle).Id, ((Bundle)bundle).Version.ToString());
            await _table.Insert(bundle, true);
        }

        public async Task<SignatureItem> GetBundleSignature(BundleItem bundle, string keyNumber)
        {
            // The id is built from bundle id and key number by SignatureItem.MakeId, so a
            // signature is found only if it was stored under that same combined id.
            return await _signatures.Select(SignatureItem.MakeId(((ObbetroEntity)bundle).Id, keyNumber));
        }

        public async Task UpdateState(string bundleId, DownloadProgressInfo progress, BundleAvailableStatus available)
        {
            var bundle = await _table.Select(bundleId);
            if (bundle == null)
            {
                return;
            }

            // Only percent and availability are compared, so a change in byte counts alone at the
            // same percent is neither written nor announced.
            if (progress.Percent == ((Bundle)bundle).DownloadStatus.Progress && 
                available == ((Bundle)bundle).DownloadStatus.Available)
            {
                return;
            }

            ((Bundle)bundle).DownloadStatus = new BundleDownloadStatus() 
            {
                Progress = progress.Percent,
                ReceivedBytes = progress.ReceivedBytes,
                TotalBytes = progress.TotalBytes,
                Available = available
            };
            await _table.Insert(bundle, true);

            // Raised only after the write completes and only when something changed; a missing
            // bundle or unchanged state returns earlier with no event.
            BundleStatusUpdated?.Invoke(this, new BundleStatusEventArgs { Bundle = bundle });
        }

        public event EventHandler<BundleStatusEventArgs> BundleStatusUpdated;
    }
}
