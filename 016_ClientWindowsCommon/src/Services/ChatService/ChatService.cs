using System;
using System.Linq;
using System.Threading.Tasks;
using Client.DataProviders.Portable.Interfaces;
using Client.Windows.Common.ContentService;
using DalraRex;

namespace Client.Windows.Common.Services.ChatService
{
    /// <summary>
    /// The account's chat channels through the content service (IChatProvider); bookmarks and
    /// notes each live in the channel named for them.
    /// </summary>
    internal class ChatService : IChatService
    {
        private const string BookmarksChannelName = "bookmarks";
        private const string NotesChannelName = "notes";

        private readonly IChatProvider _chatProvider;
        private readonly IContentServiceEventMonitor _eventMonitor;

        public ChatService(IContentClientService contentClientService)
        {
            _chatProvider = contentClientService.ChatProvider;
            _eventMonitor = contentClientService.EventMonitor;
        }

        public IChatChannelManager CreateChannelManager(Channel channel)
        {
            return new ChatChannelManager(channel, _chatProvider, _eventMonitor);
        }

        public Task SetMessageTrackingAsync(Channel channel, bool track)
        {
            return _chatProvider.SetMessageTrackingAsync(channel.Id, track);
        }

        public Task<Channel> GetBookmarkChannelAsync()
        {
            return GetChannelAsync(BookmarksChannelName);
        }

        public Task<Channel> GetNotesChannelAsync()
        {
            return GetChannelAsync(NotesChannelName);
        }

        public Task ForceChannelsUpdateAsync()
        {
            return _chatProvider.ForceUpdateAsync(true, false);
        }

        public Task ForceTrackingMessagesUpdateAsync()
        {
            return _chatProvider.ForceUpdateAsync(false, true);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Null when the account has no such channel.
        /// </summary>
        private async Task<Channel> GetChannelAsync(string name)
        {
            var channels = await _chatProvider.GetChannelsAsync();
            return channels?.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// One channel's messages: REST calls for the channel, and the event monitor's chat message
    /// events of this channel while tracking is on.
    /// </summary>
    internal class ChatChannelManager : IChatChannelManager
    {
        private readonly Channel _channel;
        private readonly IChatProvider _chatProvider;
        private readonly IContentServiceEventMonitor _eventMonitor;
        private bool _tracking;

        public ChatChannelManager(Channel channel, IChatProvider chatProvider, IContentServiceEventMonitor eventMonitor)
        {
            _channel = channel;
            _chatProvider = chatProvider;
            _eventMonitor = eventMonitor;
        }

        public event ChatMessageAddedEventHandler MessagesAdded;
        public event ChatMessageChangedEventHandler MessagesChanged;
        public event ChatMessageRemovedEventHandler MessagesRemoved;

        public Task ForceTrackingMessagesUpdateAsync()
        {
            return _chatProvider.ForceUpdateAsync(false, true);
        }

        public Task<ChannelMessage[]> GetMessagesAsync(Uri contentUri, string withBody)
        {
            return _chatProvider.GetMessagesAsync(_channel.Id, contentUri, withBody);
        }

        public Task<ChannelMessage> AddMessageAsync(Uri contentUri, string body, IMessageOptions options)
        {
            return _chatProvider.AddMessage(contentUri.ToString(), _channel.Id, body, options);
        }

        public Task RemoveMessageAsync(string messageId)
        {
            return _chatProvider.RemoveMessageAsync(messageId);
        }

        public async Task StartMessageTrackingAsync()
        {
            await _chatProvider.SetMessageTrackingAsync(_channel.Id, true);
            if (_tracking)
                return;
            _tracking = true;
            _eventMonitor.ChatMessagesAdded += EventMonitor_ChatMessagesAdded;
            _eventMonitor.ChatMessagesChanged += EventMonitor_ChatMessagesChanged;
            _eventMonitor.ChatMessagesRemoved += EventMonitor_ChatMessagesRemoved;
        }

        public async Task StopMessageTrackingAsync()
        {
            Unsubscribe();
            await _chatProvider.SetMessageTrackingAsync(_channel.Id, false);
        }

        public void Dispose()
        {
            Unsubscribe();
        }

        private void Unsubscribe()
        {
            if (!_tracking)
                return;
            _tracking = false;
            _eventMonitor.ChatMessagesAdded -= EventMonitor_ChatMessagesAdded;
            _eventMonitor.ChatMessagesChanged -= EventMonitor_ChatMessagesChanged;
            _eventMonitor.ChatMessagesRemoved -= EventMonitor_ChatMessagesRemoved;
        }

        private ChatMessagesEventArgs OfThisChannel(ChatMessagesChangedEventArgs e)
        {
            var messages = e.Messages.Where(m => m.Channel == _channel.Id).ToArray();
            return messages.Length == 0 ? null : new ChatMessagesEventArgs(messages);
        }

        private void EventMonitor_ChatMessagesAdded(object sender, ChatMessagesChangedEventArgs e)
        {
            var args = OfThisChannel(e);
            if (args != null)
                MessagesAdded?.Invoke(this, args);
        }

        private void EventMonitor_ChatMessagesChanged(object sender, ChatMessagesChangedEventArgs e)
        {
            var args = OfThisChannel(e);
            if (args != null)
                MessagesChanged?.Invoke(this, args);
        }

        private void EventMonitor_ChatMessagesRemoved(object sender, ChatMessagesChangedEventArgs e)
        {
            var args = OfThisChannel(e);
            if (args != null)
                MessagesRemoved?.Invoke(this, args);
        }
    }
}
