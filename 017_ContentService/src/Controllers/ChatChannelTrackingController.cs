/*
 * Turns message tracking for a chat channel on or off through the tracking repository, and serves
 * stored tracking items through the base controller's generic reads.
 */
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using System;
using System.Threading.Tasks;

namespace ContentService.Controllers
{
    public class ChatChannelTrackingController : ControllerBase<IChatChannelsTrackingRepository, ChatChannelTracking, ChatChannelTrackingItem>
	{
		public ChatChannelTrackingController(IChatChannelsTrackingRepository repository)
			:base(repository)
		{
			
		}

		/// <summary>
		/// Enabling reuses the channel's existing item or creates one with a new GUID id, then
		/// stores it either way. Disabling deletes by channel id.
		/// </summary>
		public async Task SetMessageTrackingAsync(string channelId, bool requestEnabled)
		{
			if (requestEnabled)
			{
				var item = await _repository.FindByChannelAsync(channelId);
				if (item == null)
				{
					item = new ChatChannelTrackingItem { Id = Guid.NewGuid().ToString(), ChannelId = channelId };
				}
				await _repository.Store(item);
			}
			else
			{
				await _repository.DeleteByChannelIdAsync(channelId);
			}
		}

		override protected ChatChannelTracking Cast(ChatChannelTrackingItem entity)
		{
			return entity;
		}
	}
}
