/*
 * Wraps chat channel, message and channel-tracking models as storable entities, and tracks local
 * edits to a message. Each From copies a model through Upcast. A message then uses the Mark
 * methods to set timestamps and add state flags, and MarkAsLocalSynched clears them all.
 */
using System;
using DalraRex;
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;

namespace ContentService.Portable.Entities
{
    public class ChatMessageItem : ChannelMessage, IEntity
    {
        /// <summary>
        /// Flags combine: MarkAsLocalAdded then MarkAsLocalChanged gives 0x05, so both IsLocalAdded
        /// and IsLocalChanged read true.
        /// </summary>
        [Flags]
        public enum ChatMessageState
        {
            Synched = 0x00,
            LocalAdded = 0x01,
            LocalRemoved = 0x02,
            LocalChanged = 0x04
        };

        public ChatMessageState MessageState { get; set; }

        /// <summary>
        /// Synched is zero, so HasFlag(Synched) would be true for every state; equality is used
        /// instead.
        /// </summary>
        [JsonIgnore]
        public bool IsSynched { get{return MessageState == ChatMessageState.Synched;} }

        [JsonIgnore]
        public bool IsLocalAdded{get{return MessageState.HasFlag(ChatMessageState.LocalAdded);}}

        [JsonIgnore]
        public bool IsLocalRemoved { get { return MessageState.HasFlag(ChatMessageState.LocalRemoved); } }

        [JsonIgnore]
        public bool IsLocalChanged { get { return MessageState.HasFlag(ChatMessageState.LocalChanged); } }

        /// <summary>
        /// Follows DeletedAt rather than LocalRemoved, so it is also true when a copied model
        /// already carries a deletion time.
        /// </summary>
        [JsonIgnore]
        public bool IsRemoved { get { return DeletedAt.HasValue; } }

        public bool IsUpdateAtMarker { get; set; }

        public void MarkAsLocalAdded(DateTime at)
        {
            LocalCreatedAt = at;
            LocalUpdatedAt = at;
            MessageState |= ChatMessageState.LocalAdded;
        }

        public void MarkAsLocalRemoved(DateTime at)
        {
            DeletedAt = at;
            LocalUpdatedAt = at;
            MessageState |= ChatMessageState.LocalRemoved;
        }
        
        public void MarkAsLocalChanged(DateTime at)
        {
            LocalUpdatedAt = at;
            MessageState |= ChatMessageState.LocalChanged;
        }

        /// <summary>
        /// Assigns rather than ORs, dropping every pending local flag at once.
        /// </summary>
        public void MarkAsLocalSynched(DateTime at)
        {
            LocalUpdatedAt = at;
            MessageState = ChatMessageState.Synched;
        }

        /// <summary>
        /// Starts the copy as Synched, so it reports no pending local edits.
        /// </summary>
        public static ChatMessageItem From(ChannelMessage source)
        {
            var target = Upcast<ChatMessageItem>.From(source);
            target.MessageState = ChatMessageState.Synched;
            return target;
        }
    }

    public class ChatChannelItem : Channel, IEntity
    {
        public static ChatChannelItem From(Channel source)
        {
            var target = Upcast<ChatChannelItem>.From(source);
            return target;
        }
    }

    public class ChatChannelTracking : ObbetroEntity
    {
        [JsonProperty("channel_id")]
        public string ChannelId { get; set; }
    }

    public class ChatChannelTrackingItem : ChatChannelTracking, IEntity
    {
        public static ChatChannelTrackingItem From(ChatChannelTracking source)
        {
            var target = Upcast<ChatChannelTrackingItem>.From(source);
            return target;
        }
    }
}
