/*
 * Holds a single Enabled flag and carries no JSON attributes.
 */
namespace Portable.Core.Models.Requests
{
    public class PostChatChannelTrackingRequest
    {
        public bool Enabled { get; set; }
    }
}
