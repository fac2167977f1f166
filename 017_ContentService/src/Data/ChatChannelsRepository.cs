/*
 * Keeps the stored chat channel list and reports how a sync changed it. SynchronizedFrom snapshots
 * the current rows, replaces the table with the incoming array, then compares old and new sets. It
 * raises removed, changed and added events in that order, each carrying the account id, and only
 * when that set is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;

namespace ContentService.Data
{
	class ChatChannelsRepository: IChatChannelsRepository
	{
		private readonly IEntityTable<ChatChannelItem> _table;

		public ChatChannelsRepository(IDataContext dataContext)
		{
			_table = dataContext.GetChatChannelsTable();
		}

		public event EventHandler<ChatChannelEventArgs> ChannelsAdded;
		public event EventHandler<ChatChannelEventArgs> ChannelsChanged;
		public event EventHandler<ChatChannelEventArgs> ChannelsRemoved;

		public async Task<IEnumerable<ChatChannelItem>> GetAll()
		{
			var result = await _table.SelectAll();
			return result;
		}

		public async Task<ChatChannelItem> Find(string id)
		{
			var result = await _table.Select(id);
			return result;
		}

		public async Task Store(ChatChannelItem item)
		{
			await _table.Insert(item, true);
		}

		public async Task SynchronizedFrom(ChatChannelItem[] source, string forAccountId)
		{
			var newChannels = source;
			// The snapshot is materialized with ToArray before ReplaceWith, so the comparisons
			// below see the old rows rather than the replaced ones.
			var currentChannels = (await _table.SelectAll()).ToArray();

			await _table.ReplaceWith(newChannels);

			// Except compares items with ChatChannelItem's equality, so what counts as added or
			// removed follows how that type defines equality.
			var addedChannels = newChannels.Except(currentChannels).ToArray();
			var removedChannel = currentChannels.Except(newChannels).ToArray();
			// A channel counts as changed when its Id is in both sets and either its name differs
			// ignoring case or its archived flag differs. For example, renaming "general" to
			// "General" raises no change.
			var changedChannels1 = newChannels.Join(currentChannels, newChannel => newChannel.Id, currentChannel => currentChannel.Id, (newChannel, currentChannel)  => new {newChannel, currentChannel})
				.Where(b => !string.Equals(b.newChannel.Name, b.currentChannel.Name, StringComparison.InvariantCultureIgnoreCase) || b.newChannel.IsArchived != b.currentChannel.IsArchived)
				.Select(b => b.newChannel)
				.ToArray();
			if(removedChannel.Length > 0)
				OnChannelsRemoved(new ChatChannelEventArgs(forAccountId, removedChannel));
			if(changedChannels1.Length > 0)
				OnChannelsChanged(new ChatChannelEventArgs(forAccountId, changedChannels1));
			if(addedChannels.Length > 0)
				OnChannelsAdded(new ChatChannelEventArgs(forAccountId, addedChannels));
		}

		/// <summary>
		/// The null-conditional invoke makes raising a no-op when nobody subscribed. Subclasses can
		/// override these methods to intercept each event.
		/// </summary>
		protected virtual void OnChannelsAdded(ChatChannelEventArgs e)
		{
			ChannelsAdded?.Invoke(this, e);
		}

		protected virtual void OnChannelsChanged(ChatChannelEventArgs e)
		{
			ChannelsChanged?.Invoke(this, e);
		}

		protected virtual void OnChannelsRemoved(ChatChannelEventArgs e)
		{
			ChannelsRemoved?.Invoke(this, e);
		}

	}
}
