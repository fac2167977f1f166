/*
 * Copies finished bundles from the backend into the local bundle store, one granted lease at a
 * time. It gets the public API once, fetches each granted lease's catalog bundles, and stores only
 * bundles whose status is exactly "done". Bundles with any other status are logged and skipped.
 */
using PelmeMex.Interfaces;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Service.Logger;
using ContentService.Service.Tools;
using Portable.Core.Models;
using Portable.Logger;

namespace ContentService.Service.Tasks
{
    using System;
    using System.Threading.Tasks;

    using DalraRex;

    internal class BundlesAquireTask : ContentServiceTaskBase
    {
        private const string BundleStatusDone = "done";

        protected override async Task ExecuteTask(PelmeMex service)
        {
            var backendApi = await service.ApiProvider.GetPublicApi();
            
            // for each lease acquire available bundles
            var leases = await service.Data.All.Leases.FindGranted();
            foreach (var lease in leases)
            {
                try
                {
                    var bundles = await backendApi.GetCatalogBundles(lease.Catalog.Id);
                    foreach (var bundle in bundles)
                    {
                        // The comparison is ordinal and case-sensitive, so a status such as "Done"
                        // is skipped.
                        if (bundle.Status != BundleStatusDone)
                        {
                            Log.Info("Bundle {0} skip because of status {1}", bundle.Id, bundle.Status);
                        }
                        else
                        {                            
                            var bundleItem = BundleItem.From(bundle);
                            await service.Data.All.Bundles.Store(bundleItem);
                        }
                    }
                }
                catch (Exception e)
                {
                    // The catch is inside the loop, so one failing catalog does not stop the other
                    // leases. Bundles stored before the error in that lease stay stored.
                    Log.Error("Bundle Aquire Error {0}", e.Message);
                }
            }
            
        }
    }
}
