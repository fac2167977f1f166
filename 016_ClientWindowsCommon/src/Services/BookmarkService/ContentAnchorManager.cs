/*
 * Keeps typed anchors for content in step with messages in a chat channel, using one channel
 * manager at a time and following the authorization state. GetChannelManager creates the manager
 * lazily under an async lock: it forces a channel refresh, lets the subclass pick the channel,
 * then starts message tracking. StopAsync disposes the manager; until then every later call reuses
 * it. Subclasses supply the body used as a message filter, the conversion from a message to T, the
 * channel lookup, and the handlers for added and removed values. Losing authorization stops
 * tracking and regaining it starts tracking again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalraRex;
using Client.DataProviders.Portable.Interfaces;
using Client.Windows.Common.ContentService;
using Nito.AsyncEx;
using Portable.Logger;

namespace Client.Windows.Common.Services.BookmarkService
{
	internal abstract class ContentAnchorManager<T>
	{
		private readonly AsyncLock _asyncLock;

		private readonly IAuthorizationProvider _authorizationProvider;

		private readonly IChatService _chatService;

		/// <summary>
		/// Cached once found, so later managers reuse it without a refresh. StopAsync clears it.
		/// </summary>
		private Channel _channel;

		private IChatChannelManager _channelManager;

		private bool _isStarted;

		public bool IsStarted => _isStarted;

		protected abstract string MessageBody { get; }

		protected ContentAnchorManager(IChatService chatService, IContentClientService contentClientService)
		{
			_asyncLock = new AsyncLock();
			_chatService = chatService;
			_authorizationProvider = contentClientService.AuthorizationProvider;
			_authorizationProvider.OnStateChanging += AuthorizationProvider_StateChanging;
			_authorizationProvider.OnStateChanged += AuthorizationProvider_StateChanged;
			_isStarted = false;
		}

		public async Task<bool> TryStartAsync()
		{
			if (!_authorizationProvider.IsAuthorized)
			{
				return false;
			}
			// An existing manager counts as started without touching _isStarted.
			if (_channelManager != null)
			{
				return true;
			}
			IChatChannelManager chatChannelManager = await GetChannelManager();
			bool flag = chatChannelManager != null;
			_isStarted = flag;
			return flag;
		}

		public async Task StopAsync()
		{
			// The finally block resets the flag, manager and channel even when stopping or
			// disposing throws, so the next GetChannelManager call builds afresh.
			IChatChannelManager chatChannelManager = _channelManager;
			if (chatChannelManager != null)
			{
				try
				{
					await chatChannelManager.StopMessageTrackingAsync();
					chatChannelManager.Dispose();
				}
				catch (Exception ex)
				{
					Log.Instance.Error("ContentAnchorManager.StopAsync {0}", ex);
				}
				finally
				{
					_isStarted = false;
					_channelManager = null;
					_channel = null;
				}
			}
		}

		protected abstract void ValueAdded(Uri contentUri, T[] bookmarks);

		protected abstract void ValueRemoved(Uri contentUri, string[] ids);

		public async Task<T[]> GetValuesAsync(Uri contentUri)
		{
			IChatChannelManager channelManager = await GetChannelManager();
			if (channelManager == null)
			{
				return null;
			}
			// Messages that Convert maps to null are dropped from the result.
			return (from s in (await channelManager.GetMessagesAsync(contentUri, MessageBody))
				select Convert(s) into b
				where b != null
				select b).ToArray();
		}

		public async Task<T> AddAsync(Uri contentUri, string body, IMessageOptions options)
		{
			IChatChannelManager channelManager = await GetChannelManager();
			if (channelManager == null)
			{
				throw new InvalidOperationException("Channel not exists");
			}
			// A non-null MessageBody replaces the caller's body, so body is used only when the
			// subclass returns null.
			return Convert(await channelManager.AddMessageAsync(contentUri, MessageBody ?? body, options));
		}

		public async Task RemoveAsync(string id)
		{
			IChatChannelManager chatChannelManager = await GetChannelManager();
			if (chatChannelManager == null)
			{
				throw new InvalidOperationException("Channel not exists");
			}
			await chatChannelManager.RemoveMessageAsync(id);
		}

		private async Task<IChatChannelManager> GetChannelManager()
		{
			// The lock serializes creation, so concurrent callers share one manager rather than
			// each starting its own.
			System.IDisposable @lock = await _asyncLock.LockAsync();
			using (@lock)
			{
				if (!_authorizationProvider.IsAuthorized)
				{
					return null;
				}
				if (_channelManager != null)
				{
					return _channelManager;
				}
				Channel channel = _channel;
				if (channel == null)
				{
					// When no channel is found, _channel stays null, so the next call refreshes
					// and looks up again.
					await _chatService.ForceChannelsUpdateAsync();
					Channel channel2 = await GetChannel(_chatService);
					channel = channel2;
					if (channel == null)
					{
						return null;
					}
					_channel = channel2;
				}
				IChatChannelManager chatChannelManager = _chatService.CreateChannelManager(channel);
				// Tracking starts before the handlers are attached and before the manager is
				// stored in _channelManager.
				await chatChannelManager.StartMessageTrackingAsync();
				chatChannelManager.MessagesAdded += ChannelManager_MessagesAdded;
				chatChannelManager.MessagesRemoved += ChannelManager_MessagesRemoved;
				_channelManager = chatChannelManager;
				return chatChannelManager;
			}
		}

		protected abstract T Convert(ChannelMessage channelMessage);

		private void ChannelManager_MessagesAdded(object sender, ChatMessagesEventArgs e)
		{
			// Keeps only messages whose body equals MessageBody and groups them by URI, ignoring
			// case. Each group key must parse as an absolute URI, or new Uri throws inside the
			// event.
			IGrouping<string, T>[] array = (from m in e.Messages
				where m.Body == MessageBody
				select m).ToLookup((ChannelMessage s) => s.Uri, Convert, StringComparer.OrdinalIgnoreCase).ToArray();
			IGrouping<string, T>[] array2 = array;
			foreach (IGrouping<string, T> grouping in array2)
			{
				Uri contentUri = new Uri(grouping.Key);
				T[] bookmarks = (from b in grouping
					where b != null
					select b).ToArray();
				ValueAdded(contentUri, bookmarks);
			}
		}

		private void ChannelManager_MessagesRemoved(object sender, ChatMessagesEventArgs e)
		{
			// Removals are not filtered by body, so the id of every removed message is passed on,
			// grouped by URI.
			IGrouping<string, ChannelMessage>[] array = e.Messages.ToLookup((ChannelMessage s) => s.Uri, StringComparer.OrdinalIgnoreCase).ToArray();
			IGrouping<string, ChannelMessage>[] array2 = array;
			foreach (IGrouping<string, ChannelMessage> grouping in array2)
			{
				Uri contentUri = new Uri(grouping.Key);
				string[] ids = (from b in grouping
					select b.Id).ToArray();
				ValueRemoved(contentUri, ids);
			}
		}

		protected abstract Task<Channel> GetChannel(IChatService chatService);

		/// <summary>
		/// As an async void handler nothing awaits it, so every exception is caught and discarded
		/// here.
		/// </summary>
		private async void AuthorizationProvider_StateChanging(object sender, AuthChangingEventArgs e)
		{
			try
			{
				if (!e.Authorizing)
				{
					await StopAsync();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Regaining authorization runs TryStartAsync, and any failure from it is discarded.
		/// </summary>
		private async void AuthorizationProvider_StateChanged(object sender, AuthChangeEventArgs e)
		{
			try
			{
				if (e.Authorized)
				{
					await TryStartAsync();
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
