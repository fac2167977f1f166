/*
 * Defines the operations on one chat channel: fetching, adding and removing messages, and
 * starting, stopping or forcing updates of message tracking. Changes are reported through the
 * added, changed and removed events. It is disposable, so whoever holds it should release it when
 * done.
 */
using System;
using System.Threading.Tasks;
using DalraRex;

namespace Client.Windows.Common.Services
{
    /// <summary>
    ///     Provides the functionality of subscribing to the channels.
    /// </summary>
    interface IChatChannelManager : IDisposable
    {
        event ChatMessageAddedEventHandler MessagesAdded;
        event ChatMessageChangedEventHandler MessagesChanged;
        event ChatMessageRemovedEventHandler MessagesRemoved;

        Task ForceTrackingMessagesUpdateAsync();

        Task<ChannelMessage[]> GetMessagesAsync(Uri contentUri, string withBody);
        Task<ChannelMessage> AddMessageAsync(Uri contentUri, string body, IMessageOptions options);
        Task RemoveMessageAsync(string messageId);

        Task StartMessageTrackingAsync();
        Task StopMessageTrackingAsync();
    }
}
