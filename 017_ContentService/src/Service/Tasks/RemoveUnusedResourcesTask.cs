using System.Threading.Tasks;
using PelmeMex;
using ContentService.Service.Tools;

namespace ContentService.Service.Tasks
{
	class RemoveUnusedResourcesTask : ContentServiceTaskBase
	{
		/// <summary>
		/// Unlinks the stored files that no lease needs any more.
		/// </summary>
		protected override async Task ExecuteTask(PelmeMex service)
		{
			var tool = new ResourceUnlinkTool(service.WorkersPool, service.Data.All.Bundles, service.Data.All.Files, service.Data.All.Leases);
			await tool.RunAsync();
		}
	}
}
