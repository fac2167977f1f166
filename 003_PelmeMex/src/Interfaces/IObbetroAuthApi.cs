/*
 * Login flow contract: open a session with credentials, trade the session for an auth code, trade
 * the code for an access token, refresh it, and read the user and accounts with it.
 */
using DalraRex;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelmeMex.Interfaces
{
    public interface IObbetroAuthApi {
        Task<SessionRef> OpenSession(string login, string password);
        Task<CodeRef> GetAuthCode(SessionRef session, string clientId);
        Task<AccessToken> GetAccessToken(CodeRef code, string clientId, string clientSecret);
        Task<AccessToken> RefreshToken(AccessToken token, string clientId, string clientSecret);
        Task<User> GetMe(AccessToken token);
        Task<IEnumerable<Account>> GetAccounts(AccessToken token);
    }
}
