/*
 * Wraps the chat endpoints: each call builds its URL from the shared router, adds account and
 * token headers read from the auth provider at call time, and awaits the REST response. The bulk
 * method maps local messages into create and update request objects and sends them, with a list of
 * ids to delete, in a single POST.
 */
using System.Linq;
using System.Threading.Tasks;
using DalraRex;
using PelmeMex.Interfaces;
using Client.REST;
using System.Collections.Generic;
using PelmeMex.Requests;
using Newtonsoft.Json;

namespace PelmeMex
{
    class ObbetroChatApi : IObbetroChatApi
    {
        /// <summary>
        /// Account and Token are read from this provider on every request rather than once, so
        /// whatever it returns at call time is what gets sent.
        /// </summary>
        private readonly IAuthDataProvider auth;

        public ObbetroChatApi(IAuthDataProvider authProvider)
        {
            this.auth = authProvider;
        }
        
        public async Task<IEnumerable<Channel>> GetChannels()
        {
            return await RestFor<IEnumerable<Channel>>
                .To(ObbetroApi.Router.Channels())
                .With(ObbetroApi.Header(this.auth.Account))
                .With(ObbetroApi.Header(this.auth.Token))
                .Get();
        }

        public async Task<IEnumerable<ChannelMessage>> GetMessages(string channelId, System.DateTime? minUpdatedAt)
        {
            return await RestFor<IEnumerable<ChannelMessage>>
                .To(ObbetroApi.Router.ChannelMessages(channelId, minUpdatedAt))
                .With(ObbetroApi.Header(this.auth.Account))
                .With(ObbetroApi.Header(this.auth.Token))
                .Get();
        }

        /// <summary>
        /// Any of the three arrays may be null; that section then stays null in the bulk body
        /// rather than becoming an empty list.
        /// </summary>
        public async Task<ChannelMessageBulkResponse> UpdateMessagesAsync(ChannelMessage[] create, string[] delete, ChannelMessage[] update)
        {
            PostListOfChannelMessageCreateRequest reqCreate = null;

            if (create != null)
            {
                // Body falls back to the message Id when null, e.g. a message with Id "a1" and no
                // body is sent with Body "a1"; the parent id is always sent as null.
                reqCreate = new PostListOfChannelMessageCreateRequest(create.Select(m => new PostChannelMessageCreateRequest()
                {
                    Id = m.Id,
                    Uri = m.Uri,
                    Body = m.Body != null ? m.Body : m.Id,
                    ChannelId = m.Channel,
                    ParentChannelMessageId = null,
                    ClientCreatedAt = m.CreatedAt,
                    ClientUpdatedAt = m.UpdatedAt,
                    Options = m.Options
                }));
            }

            PostListOfChannelMessageDeleteRequest reqDelete = null;

            if (delete != null)
            {
                reqDelete = new PostListOfChannelMessageDeleteRequest(delete);
            }

            PostListOfChannelMessageUpdateRequest reqUpdate = null;

            if (update != null)
            {
                // Update requests carry the same fields as creates except ChannelId, with the same
                // Body fallback.
                reqUpdate = new PostListOfChannelMessageUpdateRequest(update.Select(m => new PostChannelMessageUpdateRequest()
                {
                    Id = m.Id,
                    Uri = m.Uri,
                    Body = m.Body != null ? m.Body : m.Id,
                    ParentChannelMessageId = null,
                    ClientCreatedAt = m.CreatedAt,
                    ClientUpdatedAt = m.UpdatedAt,
                    Options = m.Options
                }));
            }

            var req = new PostChannelMessageBulkRequest
            {
                Create = reqCreate,
                Update = reqUpdate,
                Delete = reqDelete
            };

            // The bulk request object goes in the POST body, followed by the account and token
            // headers as in the GET calls.
            return await RestFor<ChannelMessageBulkResponse>
                .To(ObbetroApi.Router.ChannelMessagesBulk())
                .With(req)
                .With(ObbetroApi.Header(this.auth.Account))
                .With(ObbetroApi.Header(this.auth.Token))
                .Post();
        }
    }
}
