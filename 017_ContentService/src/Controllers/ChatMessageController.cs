/*
 * Serves chat messages from the messages repository, hiding every item whose DeletedAt has a
 * value. It also adds and removes messages for the account id given at construction, and can run a
 * chat update pass. Writes pass that account id to the repository. ForceUdpate hands the chat API
 * and the separately injected repositories to a ChatUpdateTool.
 */
using DalraRex;
using PelmeMex.Interfaces;
using System.Collections.Generic;
using ContentService.Interfaces;
using System;
using System.Threading.Tasks;
using System.Linq;
using ContentService.Service.Tools;
using ContentService.Portable.Entities;

namespace ContentService.Controllers
{
	public class ChatMessageController : ControllerBase<IChatMessagesRepository, ChannelMessage, ChatMessageItem>
	{
		readonly IObbetroChatApi _chatApi;
		readonly string _accountId;
		readonly IChatChannelsRepository _channelsRepository;
		readonly IChatMessagesRepository _messagesRepository;
		readonly IChatChannelsTrackingRepository _trackingRepository;

		public ChatMessageController(IObbetroChatApi chatApi, IChatMessagesRepository repository, string accountId, IChatChannelsRepository channelsRepository, IChatMessagesRepository messagesRepository, IChatChannelsTrackingRepository trackingRepository)
			:base(repository)
		{
			_chatApi = chatApi;
			_accountId = accountId;
			_channelsRepository = channelsRepository;
			_messagesRepository = messagesRepository;
			_trackingRepository = trackingRepository;

		}

		public override async Task<IEnumerable<ChannelMessage>> Get()
		{
			// Filtering happens after loading, so items with a DeletedAt value are fetched but
			// never returned.
			return (await _repository.GetAll()).Where(p => !p.DeletedAt.HasValue).Select(p => Cast(p));
		}

		public override async Task<ChannelMessage> Get(string id)
		{
			var result = await _repository.Find(id);
			// A missing id and a deleted item both yield null, so callers cannot tell them apart.
			if (result == null || result.DeletedAt.HasValue)
				return null;
			return Cast(result);
		}

		public async Task<IEnumerable<ChannelMessage>> GetAllAsync(string channelId, string contentUri, string withBody)
		{
			return (await _repository.GetAll(channelId, contentUri, withBody)).Where(p => !p.DeletedAt.HasValue).Select(p => Cast(p));
		}

		public async Task ForceUdpate(bool updateChannels, bool updateTrackingMessages)
		{
			// A new tool is built on every call. It gets _messagesRepository rather than the base
			// _repository, along with a fixed false and the two caller flags.
			var updTool = new ChatUpdateTool(_chatApi, _channelsRepository, _messagesRepository, _trackingRepository, _accountId, false, updateChannels, updateTrackingMessages);
			await updTool.RunAsync();
		}

		override protected ChannelMessage Cast(ChatMessageItem entity)
		{
			return entity;
		}

		public async Task<ChannelMessage> AddMessageAsync(string channelId, string body, string uri, IMessageOptions options)
		{
			// Format N gives 32 hex digits with no hyphens.
			var id = System.Guid.NewGuid().ToString("N").ToLowerInvariant();
			var item = new ChatMessageItem { Id = id, Channel = channelId, Body = body, Uri = uri, Options = options };
			await _repository.AddNew(new[] { item }, _accountId, true);
			// Returns the object built here, not one read back from the repository.
			return item;
		}

		public async Task RemoveMessageAsync(string messageId)
		{
			await _repository.MarkAsRemoved(new[] { messageId }, _accountId, true);
		}
	}
}
