/*
 * Response type that declares no members at all.
 */
namespace Portable.Core.Models.Requests
{
    public class PostChatChannelTrackingResponse
    {}
}
