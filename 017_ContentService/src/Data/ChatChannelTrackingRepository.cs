/*
 * Wraps the chat channel tracking table in repository calls. Lookups and deletes can go by channel
 * id instead of record id. FindByChannelAsync reads the whole table and filters in memory, and
 * DeleteByChannelIdAsync reuses it, so a delete by channel costs a full table read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;

namespace ContentService.Data
{
	class ChatChannelTrackingRepository: IChatChannelsTrackingRepository
	{
		private readonly IEntityTable<ChatChannelTrackingItem> _table;

		public ChatChannelTrackingRepository(IDataContext dataContext)
		{
			_table = dataContext.GetChatChannelTrackingTable();
		}

		public async Task<IEnumerable<ChatChannelTrackingItem>> GetAll()
		{
			var result = await _table.SelectAll();
			return result;
		}

		public async Task<ChatChannelTrackingItem> Find(string id)
		{
			var result = await _table.Select(id);
			return result;
		}

		public async Task Store(ChatChannelTrackingItem item)
		{
			await _table.Insert(item, true);
		}

		public async Task<ChatChannelTrackingItem> FindByChannelAsync(string channelId)
		{
			var all = await _table.SelectAll();
			// Returns the first record whose ChannelId matches, or null if none does. With
			// duplicate channel ids, only the first found is used.
			return all.Where (r => r.ChannelId == channelId).FirstOrDefault ();
		}

		public async Task DeleteByChannelIdAsync(string channelId)
		{
			var item = await FindByChannelAsync(channelId);
			// A missing channel is a no-op. Removal goes by the record's own Id.
			if (item != null)
			{
				await _table.Remove(item.Id);
			}
		}
	}
}
