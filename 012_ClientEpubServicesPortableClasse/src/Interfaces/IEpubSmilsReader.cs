/*
 * Declares an asynchronous reader of a book's media overlays, returning each parsed overlay under
 * a string key.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Client.EpubServices.Portable.Classes;
using Client.EpubServices.Portable.Classes.MediaOverlay;

namespace Client.EpubServices.Portable.Interfaces
{
    public interface IEpubSmilsReader
    {
        Task<IDictionary<string, EpubSmil>> ReadSmilsAsync(Epub epub);
    }
}
