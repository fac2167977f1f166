/*
 * Turns torrent content text into a BundleSource through GetDirectUrl.
 */
using Client.Core.Portable.Models;

namespace Client.Core.Portable.Interfaces
{
    public interface ITorrentParser
    {
        BundleSource GetDirectUrl(string torrentContent);
    }
}
