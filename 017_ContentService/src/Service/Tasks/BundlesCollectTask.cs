/*
 * For each stored profile, opens a client API for that profile and runs a BundlesCollectTool over
 * the shared files, leases and bundles repositories. Profiles are handled in sequence, and each
 * tool is awaited before the next profile starts.
 */
using ContentService.AppMetrics;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Service.Logger;
using ContentService.Service.Tools;
using Portable.Core.Models;

namespace ContentService.Service.Tasks
{
    using System.Threading.Tasks;

    internal class BundlesCollectTask : ContentServiceTaskBase
    {
        protected override async Task ExecuteTask(PelmeMex service)
        {
            // for each available profile
            var profiles = await service.Data.All.Profiles.GetAll();
            foreach (ProfileItem profile in profiles)
            {
                // get obbetro client api
                var api = await service.ApiProvider.GetClientApi(profile, true);
                var tool = new BundlesCollectTool(
                    api,
                    service.Data.All.Files,
                    service.Data.All.Leases,
                    service.Data.All.Bundles);
                // RunAsync catches and logs the tool's own errors, so a failing tool does not end
                // the loop. An exception from GetClientApi is not caught here.
                await tool.RunAsync();
            }
        }
    }
}
