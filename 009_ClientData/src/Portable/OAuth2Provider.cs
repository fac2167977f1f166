/*
 * Runs the OAuth2 authorization-code flow: GetAuthUri builds the login URL, TryParseCodeUri
 * extracts the code from the redirect, and RequestToken exchanges it for a token. The token lives
 * in the shared app state, which is saved after each change; the account holder is refreshed after
 * a token arrives and reset on logout. The constructor callback is awaited last in RequestToken.
 */
using System;
using DalraRex;
using PelmeMex;
using PelmeMex.Requests;
using Client.Core.Portable.Helpers;
using Client.Core.Portable.Interfaces;
using Client.REST;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Linq;

namespace Client.Data.Portable
{
    public class OAuth2Provider : IOAuth2Provider
    {
        private readonly IAppState _appState;
        private IAccountInfo _currentAccount;

        private string _clientId;
        private string _clientSecret;
        private TokenUpdatedCallback _tokenUpdateCallback;


        public OAuth2Provider(string clientId, string clientSecret, IAccountInfo currentAccount, IAppState appState, TokenUpdatedCallback tokenUpdateCallback)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;

            _currentAccount = currentAccount;
            _appState = appState;

            _tokenUpdateCallback = tokenUpdateCallback;
        }

        public bool IsUserAuthorized { get { return _appState.IsUserAuthorized; } }

        public string GetAuthUri(Uri redirectUri = null)
        {
            var request = new PostAuthCodeRequest
            {
                ClientId = _clientId
            };

            request.DistributionScope("main");
            request.IdScope("main", "accounts");
            request.StorageScope("main");
            request.SocialScope("main");

            // A null argument falls back to the shared entrance URI from UriHelper.
            var redirectUrl = redirectUri == null ? UriHelper.EntranceUri : redirectUri.ToString();

            return ObbetroApi.Router.OAuth(redirectUrl, request, false, null);
        }

        public AuthCodeUriParseResult TryParseCodeUri(string uri)
        {
            // The template goes through string.Format with no arguments, and unlike UriTranslator
            // the match runs without the IgnoreCase or Singleline options.
            var succAuthRegex = string.Format(RegexHelper.SuccessAuthRegexTemplate);

            var regexResult = Regex.Match(uri, succAuthRegex);
            var result = new AuthCodeUriParseResult
            {
                Code = string.Empty,
                Success = regexResult.Success,
                IsWrongCode = false
            };
            if (result.Success)
            {
                result.Code = regexResult.Groups["code"].Value;
                // This compares using the current culture, whereas UriTranslator compares
                // ordinally; a code of "wrong" still reports Success as true, so callers must
                // check IsWrongCode as well.
                result.IsWrongCode = String.Compare(result.Code, "wrong", StringComparison.CurrentCultureIgnoreCase) == 0;
            }

            return result;
        }

        public async Task RequestToken(string code)
        {
            var request = new PostAccessToken
            {
                ClientId = _clientId,
                ClientSecret = _clientSecret,
                Code = code,
                GrantType = "code"
            };

            var token = await RestFor<AccessToken>.To(ObbetroApi.Router.OAuthToken())
                .With(request)
                .Post();

            // The token is persisted before the account lookup, so it stays saved even if fetching
            // the accounts fails.
            SaveToken(token);

            await SynchronizeCurrentAccount(token);
            if (_tokenUpdateCallback != null)
            {
                await _tokenUpdateCallback();
            }
        }

        public async Task SynchronizeCurrentAccount(AccessToken token)
        {
            var accounts = await ObbetroApi.GetAuthApi().GetAccounts(token);
            // Prefers the first non-organization account and otherwise takes the first account of
            // any kind; an empty list sets Account to null.
            _currentAccount.Account = accounts.FirstOrDefault(a => !a.IsOrganization) ?? accounts.FirstOrDefault();
        }

        public void SaveToken(AccessToken token)
        {
            _appState.Token = token;
            _appState.Save();
        }

        public virtual async Task LogoutAsync()
        {
            // Clears the cache flag and the token and saves them before resetting the account to a
            // fresh, empty Account rather than to null.
            _appState.IsCollectionCached = false;
            _appState.Token = null;
            _appState.Save();
            _currentAccount.Account = new Account();
        }

        public async Task RefreshTokenAsync(string refreshToken)
        {
            throw new NotSupportedException();
        }

    }

}
