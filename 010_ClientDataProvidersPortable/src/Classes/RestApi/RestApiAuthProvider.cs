/*
 * Keeps a signed-in session against a REST service by putting a token in the shared HttpClient's
 * default "X-Access-Token" header, loading the current profile from "api/profiles/me" and caching
 * a signed user-info string from "api/profiles/signed". The two Authorize overloads raise
 * OnStateChanging before changing the header and OnStateChanged once the profile is set, and the
 * unauthorize and logout paths do the same with false. IsAuthorized reads only Profile, so the
 * header and the profile are shared state that these methods keep in step.
 */
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using DalraRex;
using Client.Data.Portable;
using Client.DataProviders.Portable.Interfaces;
using Client.REST.Interfaces;
using Portable.Core.Models;
using Portable.Logger;

namespace Client.DataProviders.Portable.Classes.RestApi
{
    public class RestApiAuthProvider : IAuthorizationProvider
    {
        public Profile Profile { get; private set; }
        private readonly IRestService _restApi;
        private readonly IAccountInfo _account;
        /// <summary>
        /// Cached result of the signed user-info call; reset to null when a refresh fails, on
        /// unauthorize and on logout.
        /// </summary>
        private string _signedUserInfo;
        public string SignedUserInfo => _signedUserInfo;
        public event EventHandler<AuthChangingEventArgs> OnStateChanging;
        public event EventHandler<AuthChangeEventArgs> OnStateChanged;

        public RestApiAuthProvider(IRestService restApi, IAccountInfo account)
        {
            _restApi = restApi;
            _account = account;
        }

        public async Task<AuthorizationResult> Authorize(PostAuthorizationRequest request)
        {
            // The token is requested before any header changes, so on a null or empty token the
            // response is returned as is, no events are raised and the current session stays
            // untouched.
            var res = await _restApi.Post<AuthorizationResult>("auth/token", request);
            var token = res.Token;
            if (string.IsNullOrEmpty(token))
            {
                return res;
            }
            OnStateChanging?.Invoke(this, new AuthChangingEventArgs(true));
            // Remove comes before Add because HttpHeaders.Add appends a further value to an
            // existing name instead of replacing it, which would send two tokens.
            if (_restApi.HttpClient.DefaultRequestHeaders.Contains("X-Access-Token"))
            {
                _restApi.HttpClient.DefaultRequestHeaders.Remove("X-Access-Token");
            }
            _restApi.HttpClient.DefaultRequestHeaders.Add("X-Access-Token", token);
            var profile = await _restApi.Get<Profile>($"api/profiles/me");
            Profile = profile;
            // Here the account comes from the request's AccountId, while the token overload takes
            // it from the loaded profile.
            _account.Account = (Account) request.AccountId;
            // A failed signed-info fetch is logged and swallowed so sign-in still completes,
            // leaving SignedUserInfo null.
            await TryUpdateSignedUserInfoInternalAsync();
            OnStateChanged?.Invoke(this, new AuthChangeEventArgs(true, Profile.AccountId, res.Token, Profile.UserName));
            return res;
        }

        /// <summary>
        /// Signs in with an existing token: a null profile clears the session, and an exception
        /// clears it and is rethrown. OnStateChanged fires here before the signed info is fetched,
        /// so handlers may still see the previous SignedUserInfo.
        /// </summary>
        public async Task Authorize(string token)
        {
            OnStateChanging?.Invoke(this, new AuthChangingEventArgs(true));
            if (_restApi.HttpClient.DefaultRequestHeaders.Contains("X-Access-Token"))
            {
                _restApi.HttpClient.DefaultRequestHeaders.Remove("X-Access-Token");
            }
            try
            {
                _restApi.HttpClient.DefaultRequestHeaders.Add("X-Access-Token", token);
                var profile = await _restApi.Get<Profile>($"api/profiles/me");
                if (profile != null)
                {
                    Profile = profile;
                    _account.Account = (Account) profile.AccountId;
                    OnStateChanged?.Invoke(this, new AuthChangeEventArgs(true, profile.AccountId, token, profile.UserName));
                    await TryUpdateSignedUserInfoInternalAsync();
                }
                else
                {
                    UnauthorizeCurrent();
                }
            }
            catch (Exception)
            {
                UnauthorizeCurrent();
                throw;
            }
        }

        /// <summary>
        /// Unlike the Try variant, errors reach the caller, with the cache already cleared.
        /// </summary>
        public async Task<string> UpdateSignedUserInfoAsync()
        {
            return await UpdateSignedUserInfoInternalAsync();
        }

        private async Task<bool> TryUpdateSignedUserInfoInternalAsync()
        {
            try
            {
                await UpdateSignedUserInfoInternalAsync();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("TryUpdateSignedUserInfoInternalAsync fetch error {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Clearing on failure means SignedUserInfo never keeps a value from before a failed
        /// refresh.
        /// </summary>
        private async Task<string> UpdateSignedUserInfoInternalAsync()
        {
            try
            {
                var userInfo = await GetSignedUserInfoInternalAsync();
                _signedUserInfo = userInfo;
                return userInfo;
            }
            catch (Exception)
            {
                _signedUserInfo = null;
                throw;
            }
        }

        private async Task<string> GetSignedUserInfoInternalAsync()
        {
            return await _restApi.Get<String>($"api/profiles/signed");
        }

        private void UnauthorizeCurrent()
        {
            OnStateChanging?.Invoke(this, new AuthChangingEventArgs(false));
            _signedUserInfo = null;
            if (_restApi.HttpClient.DefaultRequestHeaders.Contains("X-Access-Token"))
            {
                _restApi.HttpClient.DefaultRequestHeaders.Remove("X-Access-Token");
            }
            OnStateChanged?.Invoke(this, new AuthChangeEventArgs(false));
        }

        public void Logout()
        {
            _signedUserInfo = null;
            OnStateChanging?.Invoke(this, new AuthChangingEventArgs(false));
            // HttpHeaders.Remove returns false for an absent header instead of throwing, so no
            // Contains check is needed.
            _restApi.HttpClient.DefaultRequestHeaders.Remove("X-Access-Token");
            Profile = null;
            OnStateChanged?.Invoke(this, new AuthChangeEventArgs(false));
        }
        
        public bool IsAuthorized => Profile != null;
    }
}
