/*
 * Declares a chat channel repository that, beyond the base repository calls, syncs from a source
 * array for one account and raises added, changed and removed events.
 */
using System;
using System.Threading.Tasks;
using ContentService.Portable.Entities;

namespace ContentService.Interfaces
{
    public interface IChatChannelsRepository : IRepository<ChatChannelItem>
    {
        event EventHandler<ChatChannelEventArgs> ChannelsAdded;
        event EventHandler<ChatChannelEventArgs> ChannelsChanged;
        event EventHandler<ChatChannelEventArgs> ChannelsRemoved;

        Task SynchronizedFrom(ChatChannelItem[] source, string forAccountId);
    }
}
