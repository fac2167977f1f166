/*
 * Declares an asynchronous bookmark store queried and added to by content URI, with a start/stop
 * lifecycle whose state IsStarted exposes, plus add and remove events.
 */
using DalraRex;
using System;
using System.Threading.Tasks;

namespace Client.Windows.Common.Services {
    public interface IBookmarkService {
        bool IsStarted { get; }
        event EventHandler<BookmarksAddedEventArgs> BookmarkAdded;
        event EventHandler<BookmarkRemovedEventArgs> BookmarkRemoved;
        Task<bool> TryStartAsync();
        Task StopAsync();
        Task<BookmarkDescription[]> GetValuesAsync(Uri contentUri);
        Task<BookmarkDescription> AddAsync(Uri contentUri, string body, IMessageOptions options);
        /// <summary>
        /// Removal goes by id string, not by the content URI used elsewhere.
        /// </summary>
        Task RemoveAsync(string id);
    }
}
