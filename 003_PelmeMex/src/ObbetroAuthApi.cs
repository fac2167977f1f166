/*
 * Turns a login and password into an access token, then reads user data with it. A caller opens a
 * session, passes the SessionRef to GetAuthCode, and trades the returned code plus client
 * credentials for an AccessToken. GetMe and GetAccounts send that token as a header, and
 * RefreshToken gets a new token from an existing one. No state is kept between calls, so each
 * step's result must be handed to the next.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using DalraRex;
using PelmeMex.Requests;

using Client.REST;

namespace PelmeMex
{
    class ObbetroAuthApi : Interfaces.IObbetroAuthApi
    {
        public async Task<SessionRef> OpenSession(string login, string password)
        {
            PostAuthLocal auth = new PostAuthLocal
            {
                Login = login,
                Password = password
            };

            SessionRef result = await RestFor<SessionRef>
            .To(ObbetroApi.Router.AuthLocal())
            .With(auth)
            .Post();

            return result;
        }

        public async Task<CodeRef> GetAuthCode(SessionRef session, string clientId)
        {
            PostAuthCodeRequest request = new PostAuthCodeRequest { ClientId = clientId };
            // The requested scopes are fixed here and callers cannot change them: "main" for
            // distribution and storage, and "main", "accounts" and "groups" for identity.
            request.DistributionScope(new[] { "main" });
            request.IdScope(new[] { "main", "accounts", "groups" });
            request.StorageScope(new[] { "main" });

            CodeRef result = await RestFor<CodeRef>
            .To(ObbetroApi.Router.OAuthCode())
            .With(ObbetroApi.Header(session))
            .With(request)
            .Post();

            return result;
        }

        public async Task<AccessToken> GetAccessToken(CodeRef code, string clientId, string clientSecret)
        {
            PostAccessToken request = new PostAccessToken
            {
                ClientId = clientId,
                ClientSecret = clientSecret,
                Code = code.Value,
                GrantType = "code"
            };

            AccessToken result = await RestFor<AccessToken>
            .To(ObbetroApi.Router.OAuthToken())
            .With(request)
            .Post();

            return result;
        }

        public async Task<AccessToken> RefreshToken(AccessToken token, string clientId, string clientSecret)
        {
            PostAccessToken request = new PostAccessToken
            {
                ClientId = clientId,
                ClientSecret = clientSecret,
                RefreshToken = token.RefreshToken,
                GrantType = "refreshToken"
            };

            AccessToken result = await RestFor<AccessToken>
            .To(ObbetroApi.Router.OAuthToken())
            .With(request)
            .Post();

            return result;
        }

        public async Task<User> GetMe(AccessToken token)
        {
            // GetMe and GetAccounts are the only GET calls here, and they authenticate with the
            // token header rather than the session.
            return await RestFor<User>
            .To(ObbetroApi.Router.UsersMe())
            .With(ObbetroApi.Header(token))
            .Get();
        }

        public async Task<IEnumerable<Account>> GetAccounts(AccessToken token)
        {
            return await RestFor<IEnumerable<Account>>
            .To(ObbetroApi.Router.Accounts())
            .With(ObbetroApi.Header(token))
            .Get();
        }
    }
}
