/*
 * Refreshes each stored profile in sequence. The profile update tool runs with the profile's
 * client API, leases and software keys, and then the display name is refreshed from the auth API.
 * ExecuteWith handles one profile and is internal, so it is callable apart from ExecuteTask.
 */
using System.Linq;
using System.Threading.Tasks;
using PelmeMex;
using PelmeMex.Interfaces;
using ContentService.Service.Tools;
using ContentService.Interfaces;
using Portable.Core.Models;
using ContentService.Service.Logger;
using DalraRex;
using ContentService.Portable.Entities;
using ContentService.AppMetrics;

namespace ContentService.Service.Tasks
{
	class ProfilesUpdateTask : ContentServiceTaskBase
	{
		protected override async Task ExecuteTask(PelmeMex service)
		{
			var items = await service.Data.All.Profiles.GetAll();
			// The list is taken up front. An exception from one profile stops the remaining ones.
			var profileList = items.ToList();
			foreach (var profile in profileList)
			{
				await ExecuteWith(service, profile);
			}
		}

		internal async Task ExecuteWith(PelmeMex service, ProfileItem profile)
		{
			var clientApi = await service.ApiProvider.GetClientApi(profile, true);

			var dataProvider = await service.Data.GetOwnedBy(profile);

			var tool = new ProfileUpdateTool(clientApi, dataProvider.Leases, service.Data.All.Profiles, profile, dataProvider.SoftwareKeys);
			await tool.RunAsync();

			await UpdateProfileUserName(service.Data.All.Profiles, profile);
		}
		private async Task UpdateProfileUserName(IProfilesRepository repo, ProfileItem profile)
		{
			try
			{
				var user = await ObbetroApi.GetAuthApi().GetMe(profile.ObbetroToken);
				if (user != null && user.Info != null)
				{
					// Joins first and last name with a space. For example, Ann and Lee give "Ann
					// Lee"; a null part leaves an extra space.
					var newName = string.Format("{0} {1}", user.Info.FirstName, user.Info.LastName);
					ServiceLog.Debug("UserName updated to: {0}", newName);
					profile.UserName = newName;
					await repo.Store(profile);
				}
			}
			catch (System.Exception ex)
			{
				MetricsAggregator.Increment (ex);
			}
		}
	}
}
