/*
 * Event data that carries an array of channel messages exactly as given, so the array may be null
 * or empty.
 */
using System;
using DalraRex;

namespace Client.Windows.Common.ContentService
{
    internal class ChatMessagesEventArgs : EventArgs
    {
        public ChatMessagesEventArgs(ChannelMessage[] messages)
        {
            Messages = messages;
        }

        public ChannelMessage[] Messages { get; }
    }
}
