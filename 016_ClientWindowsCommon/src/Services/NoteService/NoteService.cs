/*
 * Adapts ContentAnchorManager to notes. It supplies the notes channel and the message body,
 * converts channel messages into NoteDescription objects, and turns the base class's add and
 * remove callbacks into the NoteAdded and NoteRemoved events. The base class drives the flow, and
 * these overrides only fill in what is specific to notes.
 */
using DalraRex;
using Client.Windows.Common.Services.BookmarkService;
using System;
using System.Threading.Tasks;

namespace Client.Windows.Common.Services.NoteService
{
	internal class NoteService : ContentAnchorManager<NoteDescription>, INoteService
	{
		public event EventHandler<NoteAddedEventArgs> NoteAdded;
		public event EventHandler<NoteRemovedEventArgs> NoteRemoved;

		public string Body { get; set; }

		public NoteService(IChatService chatService, IContentClientService contentClientService)
			: base(chatService, contentClientService)
		{
		}

		protected override string MessageBody => Body;

		protected override void ValueAdded(Uri contentUri, NoteDescription[] bookmarks)
		{
			NoteAdded?.Invoke(this, new NoteAddedEventArgs(contentUri, bookmarks));
		}

		protected override void ValueRemoved(Uri contentUri, string[] ids)
		{
			NoteRemoved?.Invoke(this, new NoteRemovedEventArgs(contentUri, ids));
		}

		/// <summary>
		/// Uses CreatedAt when it is set and otherwise falls back to LocalCreatedAt. A message that
		/// has neither timestamp, or has null Options, yields null instead of a note.
		/// </summary>
		protected override NoteDescription Convert(ChannelMessage channelMessage)
		{
			var createdAt = channelMessage.CreatedAt ?? channelMessage.LocalCreatedAt;
			if (createdAt == null)
				return null;

			var options = channelMessage.Options;
			if (options == null)
				return null;

			return new NoteDescription(channelMessage.Id, channelMessage.Body, createdAt.Value, options);
		}

		/// <summary>
		/// Notes come from their own channel, which the chat service fetches asynchronously.
		/// </summary>
		protected override Task<Channel> GetChannel(IChatService chatService)
		{
			return chatService.GetNotesChannelAsync();
		}
	}
}
