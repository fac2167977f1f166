/*
 * Defines event argument types carrying an account id with channel, message or lease arrays, or
 * carrying old and new lease pairs, a proxy config, a bundle or a profile. The channel and message
 * types are fixed at construction, while the lease types expose public setters.
 * ChatMessagesEventArgs, unlike the others, does not derive from EventArgs.
 */
using System;
using Portable.Core.Models;
using ContentService.Portable.Entities;

namespace ContentService.Interfaces
{
	public class ChatChannelEventArgs : EventArgs
	{
		/// <summary>
		/// The array reference is stored as given, so callers holding it can still change its
		/// elements after the event is raised.
		/// </summary>
		public ChatChannelEventArgs(string accountId, ChatChannelItem[] items)
		{
			AccountId = accountId;
			Items = items;
		}

		public ChatChannelItem[] Items { get; }

		public string AccountId { get; }
	}

	public class ChatMessagesEventArgs
	{
		public ChatMessagesEventArgs(string accountId, ChatMessageItem[] items)
		{
			AccountId = accountId;
			Items = items;
		}

		public ChatMessageItem[] Items { get; }

		public string AccountId { get; }
	}

	public class LeaseEventArgs : EventArgs
	{
		public string AccountId { get; set; }

		public LeaseItem[] Leases { get; set; }
	}
	/// <summary>
	/// Pairs a lease's previous and new state for one account. LeaseChangedEventArgs carries an
	/// array of these pairs.
	/// </summary>
	public class LeaseChangedPair
	{
		public string AccountId { get; set; }

		public LeaseItem Old { get; set; }

		public LeaseItem New { get; set; }
	}

	public class LeaseChangedEventArgs : EventArgs
	{
		public string AccountId { get; set; }

		public LeaseChangedPair[] Changed { get; set; }
	}

	public class ProxyChangedEventArgs : EventArgs
	{
		public ProxyConfig Config { get; private set; }

		public ProxyChangedEventArgs(ProxyConfig config)
		{
			Config = config;
		}
	}

	public class BundleStatusEventArgs : EventArgs
	{
		public BundleItem Bundle { get; set; }
	}

	public class ProfileEventArgs : EventArgs
	{
		public ProfileEventArgs (ProfileItem item)
		{
			Profile = item;
		}

		public ProfileItem Profile { get; private set; }
	}
}
