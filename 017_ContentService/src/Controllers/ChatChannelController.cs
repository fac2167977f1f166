/*
 * Exposes chat channels through the shared generic controller base, passing it the chat channel
 * repository and turning each stored item into a Channel.
 */
using DalraRex;
using ContentService.Data;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using Portable.Core.Enums;
using Client.BundleServices;
using Portable.Core;

namespace ContentService.Controllers
{
    public class ChatChannelController : ControllerBase<IChatChannelsRepository, Channel, ChatChannelItem>
    {
        public ChatChannelController( IChatChannelsRepository repository )
            : base( repository )
        {
            // intentionally left blank
        }

        /// <summary>
        /// Returns the item unchanged, so the conversion to Channel comes from how the two types
        /// relate, with no mapping code here.
        /// </summary>
        protected override Channel Cast( ChatChannelItem entity )
        {
            return entity;
        }
    }
}
