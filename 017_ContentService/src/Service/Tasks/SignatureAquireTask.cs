/*
 * Runs the signature acquiring tool against an API obtained without a profile, over the shared
 * leases, bundles, licenses, signatures and storage.
 */
using System.Threading.Tasks;
using PelmeMex;
using ContentService.Service.Tools;

namespace ContentService.Service.Tasks
{
	class SignatureAquireTask : ContentServiceTaskBase
	{
		protected override async Task ExecuteTask(PelmeMex service)
		{
			var api = await service.ApiProvider.GetPublicApi();
			var tool = new SignatureAquireTool(
				api,
				service.Data.All.Leases,
				service.Data.All.Bundles,
				service.Data.All.Licenses,
				service.Data.All.Signatures,
				service.Data.All.Storage);
			await tool.RunAsync();			
		}
	}
}
