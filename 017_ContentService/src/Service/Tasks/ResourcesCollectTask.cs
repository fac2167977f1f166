using ContentService.Portable.Entities;
using ContentService.Service.Tools;

namespace ContentService.Service.Tasks
{
    using System.Threading.Tasks;

    /// <summary>
    /// Collects the signature, licence, software key and cover resources once per profile, as
    /// BundlesCollectTask does for the bundles.
    /// </summary>
    internal class ResourcesCollectTask : ContentServiceTaskBase
    {
        protected override async Task ExecuteTask(PelmeMex service)
        {
            var all = service.Data.All;
            foreach (ProfileItem profile in await all.Profiles.GetAll())
            {
                var api = await service.ApiProvider.GetClientApi(profile, true);
                var owned = await service.Data.GetOwnedBy(profile);
                await new SignaturesCollectTool(api, all.Files, all.Signatures, all.Bundles, all.Leases).RunAsync();
                await new LicensesCollectTool(api, all.Files, owned.Licenses, owned.Leases).RunAsync();
                await new SoftwareKeysCollectTool(api, all.Files, owned.SoftwareKeys).RunAsync();
                await new CoversCollectTool(api, all.Files, owned.Leases).RunAsync();
            }
        }
    }

    /// <summary>
    /// Starts the download workers of the stored files (ResourceDownloadTool).
    /// </summary>
    internal class ResourceDownloadTask : ContentServiceTaskBase
    {
        protected override async Task ExecuteTask(PelmeMex service)
        {
            var all = service.Data.All;
            await new ResourceDownloadTool(service.WorkersPool, all.Files, all.Storage, service.DownloadWorkers).RunAsync();
        }
    }
}
