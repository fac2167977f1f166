/*
 * Two boolean flags, ChannelsUpdate and TrackingChannelsUpdate, without JSON attributes.
 */
namespace Portable.Core.Models.Requests
{
    public class PostChatForceUpdateRequest
    {
        public bool ChannelsUpdate { get; set; }
        public bool TrackingChannelsUpdate { get; set; }
    }
}
