/*
 * Returns the user for a token, or signed user info for an account.
 */
using DalraRex;
using System.Threading.Tasks;

namespace PelmeMex.Interfaces
{
    public interface IObbetroUserProvider {
        Task<User> GetUser(AccessToken token);
        Task<string> GetSignedUserInfo(string accountId);
    }
}
