/*
 * Declares chat operations over channels. It can list channels, read and add messages tied to a
 * content URI, and remove messages. It can also turn tracking of a channel on or off, and force a
 * refresh of channels and tracked channels.
 */
using System;
using System.Threading.Tasks;
using DalraRex;

namespace Client.DataProviders.Portable.Interfaces
{
    public interface IChatProvider
    {
        Task<Channel[]> GetChannelsAsync();

        Task<ChannelMessage[]> GetMessagesAsync(string channelId, Uri contentUri, string withBody);

        Task<ChannelMessage> AddMessage(string contentUri, string channelId, string body, IMessageOptions options);

        Task RemoveMessageAsync(string messageId);

        Task SetMessageTrackingAsync(string channelId, bool track);

        Task ForceUpdateAsync(bool channelsUpdate, bool trackingChannelsUpdate);
    }
}
