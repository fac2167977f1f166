using System;
using System.Threading.Tasks;
using DalraRex;

namespace Client.Windows.Common.Services.BookmarkService
{
	/// <summary>
	/// Keeps bookmarks as messages in the chat bookmarks channel, as NoteService keeps notes.
	/// </summary>
	internal class BookmarkService : ContentAnchorManager<BookmarkDescription>, IBookmarkService
	{
		public event EventHandler<BookmarksAddedEventArgs> BookmarkAdded;
		public event EventHandler<BookmarkRemovedEventArgs> BookmarkRemoved;

		public BookmarkService(IChatService chatService, IContentClientService contentClientService)
			: base(chatService, contentClientService)
		{
		}

		protected override string MessageBody => null;

		protected override void ValueAdded(Uri contentUri, BookmarkDescription[] bookmarks)
		{
			BookmarkAdded?.Invoke(this, new BookmarksAddedEventArgs(contentUri, bookmarks));
		}

		protected override void ValueRemoved(Uri contentUri, string[] ids)
		{
			BookmarkRemoved?.Invoke(this, new BookmarkRemovedEventArgs(contentUri, ids));
		}

		/// <summary>
		/// As for notes: a message with no time or no options is not a bookmark.
		/// </summary>
		protected override BookmarkDescription Convert(ChannelMessage channelMessage)
		{
			var createdAt = channelMessage.CreatedAt ?? channelMessage.LocalCreatedAt;
			if (createdAt == null)
				return null;

			var options = channelMessage.Options;
			if (options == null)
				return null;

			return new BookmarkDescription(channelMessage.Id, createdAt.Value, options);
		}

		protected override Task<Channel> GetChannel(IChatService chatService)
		{
			return chatService.GetBookmarkChannelAsync();
		}
	}
}
