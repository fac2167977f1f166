/*
 * Reads chat channels and their messages, optionally only those updated after a time, and applies
 * creates, deletes and updates in one bulk call.
 */
using DalraRex;
using PelmeMex.Requests;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelmeMex.Interfaces
{
    public interface IObbetroChatApi
    {
        Task<IEnumerable<Channel>> GetChannels();
        Task<IEnumerable<ChannelMessage>> GetMessages(string channelId, DateTime? minUpdatedAt);
        Task<ChannelMessageBulkResponse> UpdateMessagesAsync(ChannelMessage[] create, string[] delete, ChannelMessage[] update);
    }
}
