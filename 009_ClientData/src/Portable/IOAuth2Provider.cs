/*
 * OAuth2 login contract: build the authorization URI, parse the redirect, exchange the code for a
 * token and log out; the delegate runs after the token is stored.
 */
using System;
using DalraRex;
using System.Threading.Tasks;

namespace Client.Data.Portable
{
    public interface IOAuth2Provider
    {
        string GetAuthUri(Uri redirectUrl = null);
        AuthCodeUriParseResult TryParseCodeUri(string uri);
        bool IsUserAuthorized { get; }
        Task RequestToken(string code);
        Task RefreshTokenAsync(string refreshToken);
        Task LogoutAsync();
    }
    public delegate Task TokenUpdatedCallback();
}
