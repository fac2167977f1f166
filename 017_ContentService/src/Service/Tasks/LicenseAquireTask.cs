/*
 * For each valid profile in turn, gets a client API and that profile's data provider, then runs
 * the license acquiring tool with its leases and licenses.
 */
using System.Linq;
using System.Threading.Tasks;
using PelmeMex;
using PelmeMex.Interfaces;
using ContentService.Interfaces;
using ContentService.Service.Tools;

namespace ContentService.Service.Tasks
{
	class LicenseAquireTask : ContentServiceTaskBase
	{
		protected override async Task ExecuteTask(PelmeMex service)
		{
			var allProfiles = await service.Data.All.Profiles.GetAll();
			// Profiles failing IsValid are skipped. An exception on any profile ends the loop, and
			// the base class catches it.
			var validProfiles = allProfiles.Where (p => p.IsValid);
			foreach (var profile in validProfiles)
			{
				var clientApi = await service.ApiProvider.GetClientApi(profile, true);

				var dataProvider = await service.Data.GetOwnedBy(profile);

				var tool = new LicensesAquireTool(clientApi, dataProvider.Leases, dataProvider.Licenses);
				await tool.RunAsync();				
			}
		}
	}
}
