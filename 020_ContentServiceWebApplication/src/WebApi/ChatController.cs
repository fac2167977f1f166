/*
 * Exposes chat to the signed-in client: listing channels, switching message tracking on a channel,
 * forcing updates, fetching messages, and adding or removing a message. Each action bumps a
 * metrics counter, takes the service reference and the client's SessionContext from WebServer, and
 * asks the service for a channel, tracking or message controller keyed by session.AccountId, so
 * every call runs in that account's scope. Adding and removing a message then call
 * ForceUdpate(false, true) on the same message controller. NotFoundContentServiceException becomes
 * a 404 with the packed message as reason phrase; other exceptions pass through.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using DalraRex;
using ContentService.AppMetrics;
using ContentService.Controllers;
using ContentService.Exceptions;
using ContentService.Portable.Entities;
using Portable.Core.Models.Requests;

namespace ContentService.WebApplication.WebApi
{
    public class ChatController : ApiController
    {
        [AcceptVerbs("GET")]
        [ActionName("get_channels")]
        public async Task<Channel[]> GetChannels()
        {
            MetricsAggregator.Increment("Controller: Chat get channels");
            try
            {
                SessionContext session;
                PelmeMex service = WebServer.GetServiceReference(this);
                // The session is awaited before any controller is requested because its AccountId
                // selects which account's controller is handed back.
                session = await WebServer.GetClientSessionContext(this);

                ChatChannelController controller = await service.Controllers.GetChatChannelControllerAsync(session.AccountId);
                IEnumerable<Channel> channels = await controller.Get();

                // ToArray enumerates the channels here, inside the try, rather than later while
                // Web API serializes the result.
                return channels.ToArray();
            }
            catch (NotFoundContentServiceException exception)
            {
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage()
                };

                throw new HttpResponseException(response);
            }
        }

        [AcceptVerbs("PATCH")]
        [ActionName("set_track")]
        public async Task<bool> SetMessageTracking(string channelId, [FromBody] PostChatChannelTrackingRequest request)
        {
            MetricsAggregator.Increment("Controller: Chat SetMessageTracking");
            try
            {
                PelmeMex service = WebServer.GetServiceReference(this);
                SessionContext session = await WebServer.GetClientSessionContext(this);

                ChatChannelTrackingController controller = await service.Controllers.GetChatChannelTrackingControllerAsync(session.AccountId);
                // Only request.Enabled is read from the body; channelId, a simple type, is bound
                // by Web API from the URI.
                await controller.SetMessageTrackingAsync(channelId, request.Enabled);
            }
            catch (NotFoundContentServiceException exception)
            {
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage()
                };

                throw new HttpResponseException(response);
            }

            // true is returned only once SetMessageTrackingAsync has completed without throwing; a
            // caught not-found ends in 404 instead.
            return true;
        }

        [AcceptVerbs("POST")]
        [ActionName("force_update")]
        public async Task<bool> ForceUpdate(PostChatForceUpdateRequest request)
        {
            MetricsAggregator.Increment("Controller: ForceUpdate");
            try
            {
                PelmeMex service = WebServer.GetServiceReference(this);
                SessionContext session = await WebServer.GetClientSessionContext(this);

                ChatMessageController controller = await service.Controllers.GetChatChannelMessageControllerAsync(session.AccountId);
                // The two request flags are passed by position, ChannelsUpdate first and
                // TrackingChannelsUpdate second; what each one refreshes is up to the message
                // controller.
                await controller.ForceUdpate(request.ChannelsUpdate, request.TrackingChannelsUpdate);
            }
            catch (NotFoundContentServiceException exception)
            {
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage()
                };

                throw new HttpResponseException(response);
            }

            return true;
        }


        [AcceptVerbs("POST")]
        [ActionName("get_messages")]
        public async Task<ChannelMessage[]> GetMessages(string channelId, [FromBody] PostChatChannelMessagesRequest request)
        {
            MetricsAggregator.Increment("Controller: Chat GetMessages");
            try
            {
                PelmeMex service = WebServer.GetServiceReference(this);
                SessionContext session = await WebServer.GetClientSessionContext(this);
                ChatMessageController controller = await service.Controllers.GetChatChannelMessageControllerAsync(session.AccountId);

                // The filters come in the POST body: ContentUri is passed through as is, and Body
                // is handed to GetAllAsync as its suffixRequest argument.
                string contentUri = request.ContentUri;
                string suffixRequest = request.Body;
                var messagesTask = controller.GetAllAsync(channelId, contentUri, suffixRequest);

                IEnumerable<ChannelMessage> channels = await messagesTask;
                        
                 // Both the await and ToArray sit inside the try, so a not-found raised while
                 // fetching or enumerating the messages reaches the catch below.
                 return channels.ToArray();
            }
            catch (NotFoundContentServiceException exception)
            {
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage()
                };

                throw new HttpResponseException(response);
            }
        }

        [AcceptVerbs("POST")]
        [ActionName("messages")]
        public async Task<ChannelMessage> AddMessage(string id, [FromBody] PostChatCreateMessagesRequest request)
        {
            MetricsAggregator.Increment("Controller: AddMessage");
            try
            {
                ChannelMessage message;
                ChatMessageController messageController;

                PelmeMex service = WebServer.GetServiceReference(this);
                SessionContext session = await WebServer.GetClientSessionContext(this);

                messageController = await service.Controllers.GetChatChannelMessageControllerAsync(session.AccountId);
                // The route id is the first argument to AddMessageAsync, followed by the body,
                // content URI and options taken from the request.
                message = await messageController.AddMessageAsync(id, request.Body, request.ContentUri, request.Options);

                // Only the second flag is set, which in ForceUpdate carries
                // TrackingChannelsUpdate; the call is not awaited, so the created message is
                // returned without waiting for it.
                messageController.ForceUdpate(false, true);
                return message;
            }
            catch (NotFoundContentServiceException exception)
            {
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage()
                };

                throw new HttpResponseException(response);
            }
        }

        /// <summary>
        /// Shares the messages action name with AddMessage; the DELETE verb selects this one, and
        /// because it returns a plain Task, Web API answers a successful call with 204 No Content.
        /// </summary>
        [AcceptVerbs("DELETE")]
        [ActionName("messages")]
        public async Task RemoveMessage(string id)
        {
            MetricsAggregator.Increment("Controller: RemoveMessage");
            try
            {
                ChatMessageController messageController;

                PelmeMex service = WebServer.GetServiceReference(this);
                SessionContext session = await WebServer.GetClientSessionContext(this);

                messageController = await service.Controllers.GetChatChannelMessageControllerAsync(session.AccountId);
                await messageController.RemoveMessageAsync(id);

                // The same unawaited ForceUdpate(false, true) as after adding, so a removal also
                // leads to the tracking-side update.
                messageController.ForceUdpate(false, true);
            }
            catch (NotFoundContentServiceException exception)
            {
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage()
                };

                throw new HttpResponseException(response);
            }
        }
    }
}
