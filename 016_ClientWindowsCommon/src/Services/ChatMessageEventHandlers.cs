using Client.Windows.Common.ContentService;

namespace Client.Windows.Common.Services
{
    internal delegate void ChatMessageAddedEventHandler(object sender, ChatMessagesEventArgs e);

    internal delegate void ChatMessageChangedEventHandler(object sender, ChatMessagesEventArgs e);

    internal delegate void ChatMessageRemovedEventHandler(object sender, ChatMessagesEventArgs e);
}
