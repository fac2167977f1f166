/*
 * Synchronizes chat data between local repositories and the remote chat API. RunIt optionally
 * refreshes the channel list, then runs UpdateMessages for each tracked channel. UpdateMessages
 * first pushes pending local creates, deletes and edits. It then pulls messages changed since the
 * newest local update and writes both results to the message repository in one call. A static lock
 * serializes message updates across every instance of the tool, and failures whose innermost
 * exception is a WebException or SocketException end the run after logging.
 */
using DalraRex;
using PelmeMex.Interfaces;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Service.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ContentService.Service.Tools
{
    class ChatUpdateTool : ContentServiceTool
    {
        private readonly IObbetroChatApi _api;
        private readonly IChatChannelsRepository _channelsRepository;
        private readonly IChatMessagesRepository _chatMessagesRepository;
        private readonly IChatChannelsTrackingRepository _trackingRepository;


        /// <summary>
        /// Static, so one lock is shared by all ChatUpdateTool instances; UpdateMessages holds it
        /// for the whole push, pull and store sequence, so two runs in the process cannot
        /// interleave their API calls or repository writes.
        /// </summary>
        private static readonly Nito.AsyncEx.AsyncLock _asyncLock =
      new Nito.AsyncEx.AsyncLock();

        /// <summary>
        /// Passed unchanged to both repositories' SynchronizedFrom calls.
        /// </summary>
        private readonly string _profileAccountId;
        /// <summary>
        /// Forwarded only to the message repository's SynchronizedFrom; the tool itself raises
        /// nothing.
        /// </summary>
        private readonly bool _generateEvents;
        /// <summary>
        /// This flag and the next select which phases RunIt performs; with both false a run only
        /// logs its begin and finish lines.
        /// </summary>
        private readonly bool _updateChannels;
        private readonly bool _updateTrackingMessages;

        public ChatUpdateTool(
          IObbetroChatApi api,
          IChatChannelsRepository channelsRepository,
          IChatMessagesRepository chatMessagesRepository,
          IChatChannelsTrackingRepository trackingRepository,
          string profileAccountId,
          bool generateEvents,
          bool updateChannels,
          bool updateTrackingMessages)
        {
            _api = api;
            _channelsRepository = channelsRepository;
            _chatMessagesRepository = chatMessagesRepository;
            _trackingRepository = trackingRepository;

            _profileAccountId = profileAccountId;
            _generateEvents = generateEvents;
            _updateChannels = updateChannels;
            _updateTrackingMessages = updateTrackingMessages;
        }

        protected override async Task RunIt()
        {
            ServiceLog.Info("ChatUpdateTool: Begin update chat messages");

            try
            {
                // The phases run in this order, so an exception in the channel refresh skips the
                // message phase for that run.
                if (_updateChannels)
                {
                    await UpdateChannelsAsync();
                }

                if (_updateTrackingMessages)
                {
                    await CheckTrackingChannels();
                }
            }
            catch (Client.REST.Exceptions.AuthorizationClientRestException ex)
            {
                // Authorization failures are logged and rethrown unchanged, never swallowed, even
                // when a network exception caused them.
                ServiceLog.Error($"ChatUpdateTool. throwed authorization client exception {ex.Message}:\n{ex.StackTrace}");
                throw;
            }
            catch (Exception ex)
            {
                // GetBaseException returns the innermost exception, so a WebException or
                // SocketException wrapped in another exception is still recognized, while the bare
                // throw below rethrows the original outer exception.
                var exception = ex.GetBaseException();

                ServiceLog.Error($"ChatUpdateTool. throwed exception on update {exception.Message}:\n{exception.StackTrace}");

                // Any WebException ends the run without rethrowing: a non-Success status returns
                // here, and a Success status falls past the else branch. A SocketException is
                // swallowed the same way, and everything else is rethrown; the finally block logs
                // in every case.
                if (exception is WebException)
                {
                    if((exception as WebException).Status != WebExceptionStatus.Success)
                        return;
                }
                else if (!(exception is SocketException))
                {
                    throw;
                }
            }
            finally
            {
                ServiceLog.Info("ChatUpdateTool: Finish update chat messages");
            }
        }

        private async Task UpdateChannelsAsync()
        {
            var channels = await _api.GetChannels();
            // Logs at most 20 ids and puts a limit suffix on the 20th. With 25 channels, ids 1 to
            // 20 appear; the suffix also appears when exactly 20 exist.
            ServiceLog.Debug($"ChatUpdateTool. Update remote channels: {string.Join(", ", channels.Take(20).Select((c, i) => $@"{c.Id}{(i == 19 ? " (limit 20)." : string.Empty)}"))}");


            // Every remote channel is mapped to a ChatChannelItem, and the whole array goes to the
            // repository in one call.
            var senderanonimized = channels.Select(ChatChannelItem.From).ToArray();

            await _channelsRepository.SynchronizedFrom(senderanonimized, _profileAccountId);
        }

        private async Task CheckTrackingChannels()
        {
            var channels = await _trackingRepository.GetAll();
            ServiceLog.Debug($"ChatUpdateTool. Check tracking channels: {string.Join(", ", channels.Take(20).Select((c, i) => $@"{c.ChannelId}{(i == 19 ? " (limit 20)." : string.Empty)}"))}");

            // Channels are processed one after another, each waiting for the shared lock. An
            // exception in one channel stops the loop and reaches RunIt's handler.
            foreach (var chatChannelItem in channels)
            {
                var channelId = chatChannelItem.ChannelId;
                await UpdateMessages(channelId);
            }
        }

        private async Task UpdateMessages(string channelId)
        {
            ServiceLog.Debug($"ChatUpdateTool. Update messages for channel {channelId}");
            using (await _asyncLock.LockAsync())
            {
                // Pending local changes are read without a channel id, so the first channel
                // processed pushes pending messages of every channel.
                var notSynchedValues = await _chatMessagesRepository.GetNotSynchedValues();

                // These stay null when nothing is pending, and the final store check treats null
                // as nothing to record.
                IEnumerable<ChatMessageItem> successedItems = null;
                IEnumerable<string> failedItems = null;


                if (notSynchedValues.toCreate.Length > 0 || notSynchedValues.toRemove.Length > 0 || notSynchedValues.toUpdate.Length > 0)
                {
                    ServiceLog.Debug($"ChatUpdateTool. Local db contains not synched messages: " +
                        $"Added {string.Join(", ", notSynchedValues.toCreate.Take(40).Select((c, i) => $@"{c.Id}{(i == 39 ? " (limit 40)." : string.Empty)}"))} " +
                        $"Removed {string.Join(", ", notSynchedValues.toRemove.Take(40).Select((c, i) => $@"{c.Id}{(i == 39 ? " (limit 40)." : string.Empty)}"))} " +
                        $"Changed {string.Join(", ", notSynchedValues.toUpdate.Take(40).Select((c, i) => $@"{c.Id}{(i == 39 ? " (limit 40)." : string.Empty)}"))}");


                    // Deletes are sent as ids only, while creates and updates send full message
                    // items.
                    var response = await _api.UpdateMessagesAsync(notSynchedValues.toCreate, notSynchedValues.toRemove.Select(m => m.Id).ToArray(), notSynchedValues.toUpdate);

                    if (response.Create.Success.Length > 0 || response.Delete.Success.Length > 0 || response.Update.Success.Length > 0)
                    {
                        ServiceLog.Debug($"ChatUpdateTool. Local db contains synched messages: " +
                                    $"Added {string.Join(", ", response.Create.Success.Take(40).Select((c, i) => $@"{c.Id}{(i == 39 ? " (limit 40)." : string.Empty)}"))} " +
                                    $"Removed {string.Join(", ", response.Delete.Success.Take(40).Select((c, i) => $@"{c.Id}{(i == 39 ? " (limit 40)." : string.Empty)}"))} " +
                                    $"Changed {string.Join(", ", response.Update.Success.Take(40).Select((c, i) => $@"{c.Id}{(i == 39 ? " (limit 40)." : string.Empty)}"))}");
                    }

                    if (response.Create.Errors.Length > 0 || response.Delete.Errors.Length > 0 || response.Update.Errors.Length > 0)
                    {
                        ServiceLog.Debug($"ChatUpdateTool. Local db contains not synched messages and his errors: " +
                                    $"Added {string.Join(", ", response.Create.Errors.Take(40).Select((c, i) => $@"{c.Id}-{c.Error?.ToString() ?? "no text error"} {(i == 39 ? " (limit 40)." : string.Empty)}"))} " +
                                    $"Removed {string.Join(", ", response.Delete.Errors.Take(40).Select((c, i) => $@"{c.Id}-{c.Error?.ToString() ?? "no text error"} {(i == 39 ? " (limit 40)." : string.Empty)}"))} " +
                                    $"Changed {string.Join(", ", response.Update.Errors.Take(40).Select((c, i) => $@"{c.Id}-{c.Error?.ToString() ?? "no text error"} {(i == 39 ? " (limit 40)." : string.Empty)}"))}");
                    }

                    // Lists up to 20 of the items that were sent, taken from the local pending
                    // sets rather than from the server's success lists.
                    ServiceLog.Debug($"ChatUpdateTool. Local and remote db synched. Successed: " +
                                    $"{string.Join(", ", notSynchedValues.toCreate.Union(notSynchedValues.toRemove).Union(notSynchedValues.toUpdate).Take(20).Select((c, i) => $@"{c.Id}{(i == 19 ? " (limit 20)." : string.Empty)}"))}");

                    // Successful creates, deletes and updates merge into one ChatMessageItem
                    // sequence, and failed ids merge into one string sequence. Both are lazy LINQ
                    // queries, evaluated only when the repository enumerates them.
                    successedItems = response.Create.Success.Union(response.Delete.Success).Union(response.Update.Success).Select(ChatMessageItem.From);
                    failedItems = response.Create.Errors.Select(s => s.Id).Union(response.Delete.Errors.Select(s => s.Id)).Union(response.Update.Errors.Select(s => s.Id));
                }

                // The pull is incremental: only messages changed after the channel's newest local
                // update time are requested. A null date is passed through as-is.
                var date = await _chatMessagesRepository.GetMaximumUpdateAsync(channelId);
                ServiceLog.Debug($"ChatUpdateTool. Get messages for {channelId}. Max date: {date?.ToString() ?? "no date"} ");

                var messages = await _api.GetMessages(channelId, date);

                var removed = new List<ChannelMessage>();
                var added = new List<ChannelMessage>();
                foreach (var message in messages)
                {
                    if (!message.UpdatedAt.HasValue)
                    {
                        return;
                    }

                    // A message with DeletedAt set counts as removed even if it was also edited;
                    // every other message is treated as added or changed.
                    if (message.DeletedAt.HasValue)
                    {
                        ServiceLog.Debug("Chat: After last update: Removed message {0}", message.Id);
                        removed.Add(message);
                    }
                    else
                    {
                        ServiceLog.Debug("Chat: After last update: Added\\changed message {0}", message.Id);
                        added.Add(message);
                    }
                }

                // The push results are stored only here, together with any pulled changes, even
                // when nothing came back from the server.
                if (removed.Count > 0 || added.Count > 0 || successedItems != null || failedItems != null)
                {
                    ServiceLog.Debug("ChatUpdateTool. Update db");
                    // Pulled removals and additions are mapped to ChatMessageItem lazily. They are
                    // stored with the push outcomes, the account id, the channel id and the event
                    // flag in a single repository call.
                    await _chatMessagesRepository.SynchronizedFrom(removed.Select(ChatMessageItem.From), added.Select(ChatMessageItem.From), successedItems, failedItems, _profileAccountId, channelId, _generateEvents);
                }
            }
        }
    }
}
