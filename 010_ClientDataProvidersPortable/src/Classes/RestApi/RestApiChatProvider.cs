/*
 * Carries out chat operations by turning each call into one HTTP request on the shared REST
 * service. The operations are listing channels, fetching and creating messages, removing a
 * message, switching channel tracking, and forcing an update. Path values are filled in by the
 * service's Url helper from an anonymous object whose property names match the placeholders in the
 * template. Request bodies are built from request models.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using DalraRex;
using Client.DataProviders.Portable.Interfaces;
using Client.REST;

namespace Client.DataProviders.Portable.Classes.RestApi
{
    public class RestApiChatProvider : IChatProvider
    {
        private readonly RestService _restApi;

        public RestApiChatProvider(RestService restApi)
        {
            _restApi = restApi;
        }

        public async Task<Channel[]> GetChannelsAsync()
        {
            return await _restApi.Get<Channel[]>("api/chat/get_channels");
        }
        
        public async Task<ChannelMessage[]> GetMessagesAsync(string channelId, Uri contentUri,string withBody)
        {
            var req = new global::Portable.Core.Models.Requests.PostChatChannelMessagesRequest()
            {
                // contentUri must not be null, because ToString is called on it directly.
                ContentUri = contentUri.ToString(),
            };

            return await _restApi.Post<ChannelMessage[]>(_restApi.Url("api/chat/get_messages/{channelId}", new {channelId}),
                req);
        }

        public async Task<ChannelMessage> AddMessage(string contentUri, string channelId, string body, IMessageOptions options)
        {
            var req = new global::Portable.Core.Models.Requests.PostChatCreateMessagesRequest()
            {
                ContentUri = contentUri,
                Body = body,
                Options = options,
                ChannelId = channelId
            };

            // The anonymous property is named id to match the {id} placeholder, so the channel id
            // is sent both in the path and in the body as ChannelId.
            return await _restApi.Post<ChannelMessage>(_restApi.Url("api/chat/messages/{id}", new { id = channelId}), req);
        }

        public async Task RemoveMessageAsync(string messageId)
        {
            await _restApi.Delete(_restApi.Url("api/chat/messages/{messageId}", new {messageId}));
        }

        public async Task SetMessageTrackingAsync(string channelId, bool track)
        {
            var req = new global::Portable.Core.Models.Requests.PostChatChannelTrackingRequest()
            {
                Enabled = track
            };
            // The bool returned by Patch is thrown away, so callers only learn that the request
            // finished.
            await _restApi.Patch<bool>(_restApi.Url("api/chat/set_track/{channelId}", new {channelId}), req);
        }

        public async Task ForceUpdateAsync(bool channelsUpdate, bool trackingChannelsUpdate)
        {
            var req = new global::Portable.Core.Models.Requests.PostChatForceUpdateRequest()
            {
                ChannelsUpdate = channelsUpdate,
                TrackingChannelsUpdate = trackingChannelsUpdate
            };
            await _restApi.Post<bool>("api/chat/force_update",req);
        }
    }
}
