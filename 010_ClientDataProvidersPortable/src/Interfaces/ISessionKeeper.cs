/*
 * Declares a single asynchronous attempt to authorize the session.
 */
using System.Threading.Tasks;

namespace Client.DataProviders.Portable.Interfaces
{
    public interface ISessionKeeper
    {
        Task TryAuthorize();
    }
}
