/*
 * Keeps chat messages in a local entity table, records local adds and removals with marks, and
 * merges server results back in. AddNew and MarkAsRemoved mark items before storing them.
 * GetNotSynchedValues sorts the unsynched items into create, update and remove arrays.
 * SynchronizedFrom replaces the whole table with a merged set and raises Added, Changed and
 * Removed events for the differences. The table and one async reader-writer lock are the shared
 * state. Every lock taken here is in writer mode, and events are raised only after the lock is
 * released.
 */
namespace ContentService.Data
{
    using ContentService.Interfaces;
    using ContentService.Portable.Entities;
    using ContentService.Service.Logger;
    using Nito.AsyncEx;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    internal class ChatMessagesRepository : IChatMessagesRepository
    {
        private readonly Portable.Interfaces.IEntityTable<ChatMessageItem> _table;

        /// <summary>
        /// Only writer locks are taken in this class, so the locking methods run one at a time,
        /// while GetAll, Find, Store and RemoveByIdAsync take no lock.
        /// </summary>
        private AsyncReaderWriterLock _locker;

        #region Events

        public event EventHandler<ChatMessagesEventArgs> MessagesAdded;
        public event EventHandler<ChatMessagesEventArgs> MessagesChanged;
        public event EventHandler<ChatMessagesEventArgs> MessagesRemoved;

        #endregion Events

        public ChatMessagesRepository(IDataContext dataContext)
        {
            _table = dataContext.GetChatChannelMessageTable();
            _locker = new AsyncReaderWriterLock();
        }

        #region Repository Implementation

        /// <summary>
        /// Removes ids one awaited call at a time in the given order, takes no lock and raises no
        /// event.
        /// </summary>
        public async Task RemoveByIdAsync(IEnumerable<string> itemsIds)
        {
            foreach (var itemId in itemsIds)
            {
                await _table.Remove(itemId);
            }
        }

        /// <summary>
        /// channelId is required; withBody and contentUri are optional filters compared ordinally
        /// ignoring case, and a null filter is skipped. For example, withBody "HI" matches a body
        /// of "hi".
        /// </summary>
        public async Task<IEnumerable<ChatMessageItem>> GetAll(string channelId, string contentUri, string withBody)
        {
            if (channelId == null)
            {
                throw new ArgumentNullException("channelId");
            }

            // The whole table is loaded and then filtered in memory, and the extra Where clauses
            // stay deferred until the caller enumerates the result.
            var notRemovedItems = (from m in await _table.SelectAll() where m.Channel == channelId select m);

            if (withBody != null)
                notRemovedItems = notRemovedItems.Where(m => string.Equals(m.Body, withBody, StringComparison.OrdinalIgnoreCase));

            if (contentUri != null)
                notRemovedItems = notRemovedItems.Where(m => string.Equals(m.Uri, contentUri, StringComparison.OrdinalIgnoreCase));

            return notRemovedItems;
        }

        public async Task<IEnumerable<ChatMessageItem>> GetAll()
        {
            return await _table.SelectAll();
        }

        public async Task<ChatMessageItem> Find(string id)
        {
            return await _table.Select(id);
        }

        public async Task Store(ChatMessageItem item)
        {
            await _table.Insert(item, true);
        }

        /// <summary>
        /// Every item is marked as locally added and inserted under one writer lock. If
        /// generateEvent is set, the Added event then carries the same array.
        /// </summary>
        public async Task AddNew(ChatMessageItem[] items, string forAccountId, bool generateEvent)
        {
            // Logs at most the first 40 ids, and the 40th id gets a "(limit 40)." suffix even when
            // there are exactly 40 items.
            ServiceLog.Info($"ChatMessagesRepository. Add new messages to local db: {string.Join(", ", items.Take(40).Select((c, i) => $"{c.Id}{(i == 39 ? " (limit 40)." : string.Empty)}"))}");
            using (await _locker.WriterLockAsync())
            {
                foreach (var item in items)
                {
                    // DateTime.UtcNow is read for each item, so items in one batch can get
                    // slightly different timestamps.
                    item.MarkAsLocalAdded(DateTime.UtcNow);
                    await this.Store(item);
                }
            }

            if (generateEvent)
            {
                this.OnMessagesAdded(new ChatMessagesEventArgs(forAccountId, items));
            }
        }

        /// <summary>
        /// The lock is taken per id rather than around the loop, so other writers can run between
        /// ids. Ids not found in the table are skipped and left out of the event.
        /// </summary>
        public async Task MarkAsRemoved(string[] itemsIds, string forAccountId, bool generateEvent)
        {
            ServiceLog.Info($"ChatMessagesRepository. Mark messages as removed in local db: {string.Join(", ", itemsIds.Take(40).Select((c, i) => $"{c}{(i == 39 ? " (limit 40)." : string.Empty)}"))}");
            List<ChatMessageItem> removingItems = new List<ChatMessageItem>();

            foreach (var itemId in itemsIds)
            {
                using (await _locker.WriterLockAsync())
                {
                    var currentItem = await _table.Select(itemId);
                    if (currentItem == null)
                        continue;

                    // An unsynched item is deleted from the table. A synched item stays in the
                    // table with a local-removed mark and its current time.
                    if (!currentItem.IsSynched)
                    {
                        await _table.Remove(itemId);
                    }
                    else
                    {
                        currentItem.MarkAsLocalRemoved(DateTime.UtcNow);
                        await this.Store(currentItem);
                    }
                    removingItems.Add(currentItem);
                }
            }

            if (generateEvent)
            {
                // The event lists both deleted and marked items. It is raised even when nothing
                // was found, with an empty array.
                this.OnMessagesRemoved(new ChatMessagesEventArgs(forAccountId, removingItems.ToArray()));
            }
        }

        #region Methods

        /// <summary>
        /// This returns null when the channel holds no message or none has a date. Marker messages
        /// are included in the result.
        /// </summary>
        public async Task<DateTime?> GetMaximumUpdateAsync(string channelId)
        {
            var allMessages = await _table.SelectAll();
            return allMessages
                .Where(m => m.Channel == channelId)
                .Select(m => m.UpdatedAt)
                .Max();
        }

        public async Task<ChatSynchedValues> GetNotSynchedValues()
        {
            // A writer lock keeps the snapshot consistent with concurrent writers even though this
            // method only reads.
            using (await _locker.WriterLockAsync())
            {
                var allMessages = await this.GetAll();
                var notSynchedMessages = allMessages.Where(item => !item.IsSynched).ToArray();

                // An unsynched item lands in each array whose flag it has, so it can appear in
                // several arrays or in none.
                return new ChatSynchedValues
                {
                    toCreate = notSynchedMessages.Where(item => item.IsLocalAdded).ToArray(),
                    toUpdate = notSynchedMessages.Where(item => item.IsLocalChanged).ToArray(),
                    toRemove = notSynchedMessages.Where(item => item.IsLocalRemoved).ToArray()
                };
            }
        }

        /// <summary>
        /// Takes a snapshot of the whole table, merges the server values into it, replaces the
        /// table, then compares the snapshot with the merged set to raise events. Items listed in
        /// successedItems are left out of every event.
        /// </summary>
        public async Task SynchronizedFrom(IEnumerable<ChatMessageItem> deletedMessages, IEnumerable<ChatMessageItem> updatedMessages, IEnumerable<ChatMessageItem> successedItems, IEnumerable<string> failedItems, string forAccountId, string channelId, bool generateEvents)
        {
            ServiceLog.Info("ChatMessagesRepository. Synchronize with values.");
            ChatMessageItem[] currMessages;
            ChatMessageItem[] newMessages;
            List<ChatMessageItem> newMessagesList;
            using (await _locker.WriterLockAsync())
            {
                //get current messages
                currMessages = (await this.GetAll()).ToArray();

                // Union yields updatedMessages first, so when two items are equal under the item
                // type's equality, the server copy wins. Deleted items and items flagged IsRemoved
                // are then dropped.
                newMessages = updatedMessages.Union(currMessages).Except(deletedMessages).Where(s => !s.IsRemoved).ToArray();


                newMessagesList = newMessages.ToList();
                // This is null when no merged message has a date.
                var maxNewUpdateAt = newMessagesList.Where(m => m.UpdatedAt.HasValue).Select(m => m.UpdatedAt).Max();

                //get max update for deleted messages
                var deletedUpdateAt = deletedMessages.Where(m => m.UpdatedAt.HasValue).Select(m => m.UpdatedAt).Max();
                ServiceLog.Debug($"ChatMessagesRepository. Check max update date before refresh repository. Table {maxNewUpdateAt?.ToString() ?? "no dates"}. From deleting messages {deletedUpdateAt?.ToString() ?? "no dates"}");
                //check table max update and deleted update. if deleted messages contains the latest date then add latest message to table
                if ((!maxNewUpdateAt.HasValue && deletedUpdateAt.HasValue) || (maxNewUpdateAt.HasValue && deletedUpdateAt.HasValue && maxNewUpdateAt.Value < deletedUpdateAt.Value))
                {
                    // If several deleted messages share the latest date, the first one is used.
                    var latestDeletedMessage = deletedMessages.FirstOrDefault(m => m.UpdatedAt == deletedUpdateAt);
                    ServiceLog.Debug($"ChatMessagesRepository. Deleting messages contains lates date. Add this message to table: {latestDeletedMessage.Id}");
                    if (latestDeletedMessage != null)
                    {
                        latestDeletedMessage.IsUpdateAtMarker = true;
                        // The marker goes only into newMessagesList, not newMessages, so the
                        // inserted and removed diffs never see it, but the changed diff does.
                        newMessagesList.Add(latestDeletedMessage);
                    }
                }
                else
                {
                    ServiceLog.Debug("ChatMessagesRepository. Table contains lates date. Leave as is.");
                }

                //set synchronized values
                await _table.ReplaceWith(newMessagesList);
            }

            // A null successedItems is treated as empty. It is only needed for the diffs below.
            if (successedItems == null)
            {
                successedItems = Enumerable.Empty<ChatMessageItem>();
            }

            // Inserted items are merged items without DeletedAt that were not in the snapshot.
            var inserted = newMessages.Where(s => !s.DeletedAt.HasValue).Except(currMessages).Except(successedItems).ToArray();
            // Removed items are snapshot items missing from the merged set. Earlier markers are
            // excluded, so dropping a marker raises no Removed event.
            var removed = currMessages.Where(s => !s.IsUpdateAtMarker).Except(newMessages).Except(successedItems).ToArray();
            // New and old items are paired by Id and reported when any of the six compared fields
            // differ. Options is compared with Object.Equals.
            var changed = newMessagesList
                                .Except(successedItems)
                                .Join(currMessages, newValue => newValue.Id, currentValue => currentValue.Id, (newValue, currentValue) => new { newValue, currentValue })
                                .Where(b => (!b.newValue.DeletedAt.HasValue)) //processed in RemovedMessages
                                .Where(b => !(b.newValue.Body == b.currentValue.Body
                                            && b.newValue.Uri == b.currentValue.Uri
                                            && b.newValue.CreatedBy == b.currentValue.CreatedBy
                                            && b.newValue.Parent == b.currentValue.Parent
                                            && b.newValue.UpdatedAt == b.currentValue.UpdatedAt
                                            && Object.Equals(b.newValue.Options, b.currentValue.Options)))
                                            .Select(b => b.newValue)
                                .Except(successedItems)
                                .ToArray();

            // Events fire in the order removed, changed, inserted, each only when non-empty, after
            // the writer lock has been released.
            if (removed.Length != 0)
            {
                ServiceLog.Debug($"ChatMessagesRepository. removed messages {string.Join(", ", removed.Take(40).Select((c, i) => $"{c.Id}{(i == 39 ? " (limit 40)." : string.Empty)}"))}");
                this.OnMessagesRemoved(new ChatMessagesEventArgs(forAccountId, removed));
            }
            if (changed.Length != 0)
            {
                ServiceLog.Debug($"ChatMessagesRepository. changed messages {string.Join(", ", changed.Take(40).Select((c, i) => $"{c.Id}{(i == 39 ? " (limit 40)." : string.Empty)}"))}");
                this.OnMessagesChanged(new ChatMessagesEventArgs(forAccountId, changed));
            }

            if (inserted.Length != 0)
            {
                ServiceLog.Debug($"ChatMessagesRepository. inserted messages {string.Join(", ", inserted.Take(40).Select((c, i) => $"{c.Id}{(i == 39 ? " (limit 40)." : string.Empty)}"))}");
                this.OnMessagesAdded(new ChatMessagesEventArgs(forAccountId, inserted));
            }
        }

        /// <summary>
        /// The null-conditional invoke makes this a no-op without subscribers, and subclasses can
        /// override it to hook or suppress the event.
        /// </summary>
        protected virtual void OnMessagesAdded(ChatMessagesEventArgs e)
        {
            MessagesAdded?.Invoke(this, e);
        }

        protected virtual void OnMessagesChanged(ChatMessagesEventArgs e)
        {
            MessagesChanged?.Invoke(this, e);
        }

        protected virtual void OnMessagesRemoved(ChatMessagesEventArgs e)
        {
            MessagesRemoved?.Invoke(this, e);
        }

        #endregion Methods

        #endregion Repository Implementation
    }
}
