/*
 * Stores chat messages and raises added, changed and removed events; AddNew and MarkAsRemoved take
 * a flag that controls event generation. Beyond per-channel reads and the latest update time, it
 * reports values not yet synchronized and takes the outcome of a synchronization pass for one
 * account and channel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ContentService.Data;
using ContentService.Portable.Entities;

namespace ContentService.Interfaces
{
    public interface IChatMessagesRepository : IRepository<ChatMessageItem>
    {
        event EventHandler<ChatMessagesEventArgs> MessagesAdded;
        event EventHandler<ChatMessagesEventArgs> MessagesChanged;
        event EventHandler<ChatMessagesEventArgs> MessagesRemoved;

        Task AddNew(ChatMessageItem[] items, string forAccountId, bool generateEvent);

        Task MarkAsRemoved(string[] itemsIds, string forAccountId, bool generateEvent);

        Task RemoveByIdAsync(IEnumerable<string> itemsIds);

        Task<IEnumerable<ChatMessageItem>> GetAll(string channelId, string contentUri = null, string withBody = null);

        /// <summary>
        /// Null when no message of the channel has an update time.
        /// </summary>
        Task<DateTime?> GetMaximumUpdateAsync(string channelId);

        Task<ChatSynchedValues> GetNotSynchedValues();

        /// <summary>
        /// Failed items arrive as ids only, while the other groups carry whole message items.
        /// </summary>
        Task SynchronizedFrom(IEnumerable<ChatMessageItem> deletedMessages, IEnumerable<ChatMessageItem> updatedMessages,
            IEnumerable<ChatMessageItem> successedItems, IEnumerable<string> failedItems, string profileAccountId, string channelId,
            bool generateEvents);
    }
}
