/*
 * Returns UserCredentials for a given user name.
 */
using Client.Core.Portable.Models;

namespace Client.Core.Portable.Interfaces
{
    public interface IUserCredentialsProvider
    {
        UserCredentials GetCredentials(string userName);
    }
}
