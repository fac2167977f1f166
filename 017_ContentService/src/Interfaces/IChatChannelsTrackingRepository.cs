/*
 * Stores channel tracking records and adds lookup and deletion by channel id to the generic
 * repository operations.
 */
using ContentService.Portable.Entities;
using System.Threading.Tasks;

namespace ContentService.Interfaces
{
    public interface IChatChannelsTrackingRepository : IRepository<ChatChannelTrackingItem>
    {
        Task<ChatChannelTrackingItem> FindByChannelAsync(string channelId);

        Task DeleteByChannelIdAsync(string channelId);
    }
}
