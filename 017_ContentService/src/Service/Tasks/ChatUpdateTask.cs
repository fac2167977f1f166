/*
 * For every stored profile, builds a ChatUpdateTool from that account's chat API and the chat
 * repositories of the provider returned for that profile, then runs it. Profiles are processed one
 * after another.
 */
using PelmeMex.Interfaces;

using ContentService.Interfaces;

using ContentService.Portable.Entities;

using ContentService.Service.Tools;

namespace ContentService.Service.Tasks
{
    using System.Threading.Tasks;

    internal class ChatUpdateTask : ContentServiceTaskBase
    {
        protected override async Task ExecuteTask(PelmeMex service)
        {
            // for each available profile
            var profiles = await service.Data.All.Profiles.GetAll();
            foreach (ProfileItem profile in profiles)
            {
                // get chat api
                IObbetroChatApi api = await service.ApiProvider.GetChatApi(profile.AccountId);
                // These repositories come from the provider returned by GetOwnedBy for this
                // profile, not from service.Data.All as in the other tasks.
                IDataProvider provider = await service.Data.GetOwnedBy(profile);
                var tool = new ChatUpdateTool(
                    api, 
                    provider.ChatChannels,
                    provider.ChatMessages,
                    provider.ChatChannelsTracking,
                    profile.AccountId,
                    true,
                    true,
                    true);

                // Errors inside the tool are caught by RunAsync. An exception from GetChatApi or
                // GetOwnedBy ends the whole task.
                await tool.RunAsync();
            }
        }
    }
}
