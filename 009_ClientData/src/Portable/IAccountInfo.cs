/*
 * Holds the current account; the OAuth provider overwrites it on login and logout.
 */
using DalraRex;

namespace Client.Data.Portable
{
    public interface IAccountInfo
    {
        Account Account { get; set; }
    }
}
