/*
 * Holds three arrays of chat messages, grouped as items to remove, to create and to update.
 */
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;

namespace ContentService.Data
{
    public class ChatSynchedValues
    {
        public ChatMessageItem[] toRemove { get; set; }
        public ChatMessageItem[] toCreate { get; set; }
        public ChatMessageItem[] toUpdate { get; set; }
    }
}
