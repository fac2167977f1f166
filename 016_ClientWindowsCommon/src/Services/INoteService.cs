/*
 * Defines a note service with a start attempt that reports success as a bool, a stop, and methods
 * to fetch, add and remove notes for a content URI. It raises events when notes are added or
 * removed.
 */
using DalraRex;
using System;
using System.Threading.Tasks;

namespace Client.Windows.Common.Services
{
    public interface INoteService
    {
        #region public events

        event EventHandler<NoteAddedEventArgs> NoteAdded;

        event EventHandler<NoteRemovedEventArgs> NoteRemoved;

        #endregion

        #region public methods

        bool IsStarted { get; }

        Task<bool> TryStartAsync();

        Task StopAsync();

        Task<NoteDescription[]> GetValuesAsync(Uri contentUri);

        Task<NoteDescription> AddAsync(Uri contentUri, string body, IMessageOptions options);

        Task RemoveAsync(string id);

        #endregion
    }
}
