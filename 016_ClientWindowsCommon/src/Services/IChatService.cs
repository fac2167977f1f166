/*
 * Defines a disposable chat service that creates a manager for each channel, turns message
 * tracking on or off for a channel, looks up the bookmark and notes channels, and forces channel
 * or message refreshes.
 */
using System;
using System.Threading.Tasks;
using DalraRex;

namespace Client.Windows.Common.Services
{
    /// <summary>
    /// Provides the service to work with the channels.
    /// </summary>
    interface IChatService : IDisposable
    {
        IChatChannelManager CreateChannelManager(Channel channel);

        Task SetMessageTrackingAsync(Channel channel, bool track);

        Task<Channel> GetBookmarkChannelAsync();
        Task<Channel> GetNotesChannelAsync();

        Task ForceChannelsUpdateAsync();
        Task ForceTrackingMessagesUpdateAsync();
    }
}
