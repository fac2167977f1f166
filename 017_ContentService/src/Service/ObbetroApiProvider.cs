/*
 * Hands out cloud API clients, each with an auth data provider that reads the account's stored
 * profile. The per-account client API is cached by account id. The chat, public and auth APIs are
 * obtained afresh on each request. Each request that passes its argument check raises
 * OnBeforeConnect first. ObbetroUserInformer uses the auth API to fetch the user for a token,
 * turning failures into a validation result, and uses the client API to read signed user info for
 * a stored profile.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Client.REST.Exceptions;
using DalraRex;
using PelmeMex;
using PelmeMex.Interfaces;
using ContentService.Interfaces;
using ContentService.Portable.Entities;

namespace ContentService.Service
{
    /// <summary>
    /// The cloud APIs of 003 ObbetroApi, the client and chat ones per account with an AuthDataProvider
    /// that reads the account's stored profile.
    /// </summary>
    internal class ObbetroApiProvider : IObbetroApiProvider, IAuthDataProvidersSource
    {
        private readonly IProfilesRepository _profiles;
        /// <summary>
        /// Keyed by account id. Entries are replaced but never removed here.
        /// </summary>
        private readonly ConcurrentDictionary<string, IObbetroClientApi> _clients = new ConcurrentDictionary<string, IObbetroClientApi>();

        public event EventHandler OnBeforeConnect;

        public ObbetroApiProvider(IProfilesRepository profiles)
        {
            _profiles = profiles;
        }

        public IAuthDataProvider CreateProvider(string accountId)
        {
            return new AuthDataProvider(_profiles, accountId);
        }

        public async Task<IObbetroClientApi> GetClientApi(ProfileItem profile, bool permitCached = true)
        {
            // A missing profile or account id returns null before OnBeforeConnect is raised.
            if (profile == null || string.IsNullOrEmpty(profile.AccountId))
            {
                return null;
            }

            OnBeforeConnect?.Invoke(this, EventArgs.Empty);

            IObbetroClientApi api;
            // With permitCached false the lookup is skipped, and the new client below replaces the
            // cached one.
            if (permitCached && _clients.TryGetValue(profile.AccountId, out api))
            {
                return api;
            }

            api = ObbetroApi.GetClientApi(CreateProvider(profile.AccountId));
            _clients[profile.AccountId] = api;
            return api;
        }

        public async Task<IObbetroChatApi> GetChatApi(string accountId)
        {
            if (string.IsNullOrEmpty(accountId))
            {
                return null;
            }

            OnBeforeConnect?.Invoke(this, EventArgs.Empty);
            // Not cached: each call builds a new chat API with a fresh auth data provider.
            return ObbetroApi.GetChatApi(CreateProvider(accountId));
        }

        public async Task<IObbetroPublicApi> GetPublicApi()
        {
            OnBeforeConnect?.Invoke(this, EventArgs.Empty);
            return ObbetroApi.GetPublicApi();
        }

        public async Task<IObbetroAuthApi> GetAuthApi()
        {
            OnBeforeConnect?.Invoke(this, EventArgs.Empty);
            return ObbetroApi.GetAuthApi();
        }
    }

    /// <summary>
    /// Checks a cloud token and reads its user through the auth API, and the signed user info
    /// through the account's client API.
    /// </summary>
    internal class ObbetroUserInformer : IObbetroTokenValidator, IObbetroUserProvider
    {
        private readonly IObbetroApiProvider _apiProvider;
        private readonly IProfilesRepository _profiles;

        public ObbetroUserInformer(IObbetroApiProvider apiProvider, IProfilesRepository profiles)
        {
            _apiProvider = apiProvider;
            _profiles = profiles;
        }

        /// <summary>
        /// A null user, or an authorization or forbidden REST error, means the token is invalid.
        /// Any other exception is reported as a failed operation, so a failure that is not a
        /// rejection of the token is not treated as one.
        /// </summary>
        public async Task<TokenValidationResult> IsObbetroTokenValid(AccessToken token)
        {
            try
            {
                var user = await GetUser(token);
                return user != null ? TokenValidationResult.Valid : TokenValidationResult.InvalidToken;
            }
            catch (AuthorizationClientRestException)
            {
                return TokenValidationResult.InvalidToken;
            }
            catch (ForbiddenClientRestException)
            {
                return TokenValidationResult.InvalidToken;
            }
            catch (Exception)
            {
                return TokenValidationResult.OperationIsFailed;
            }
        }

        public async Task<User> GetUser(AccessToken token)
        {
            var authApi = await _apiProvider.GetAuthApi();
            return await authApi.GetMe(token);
        }

        public async Task<string> GetSignedUserInfo(string accountId)
        {
            var profile = await _profiles.Find(accountId);
            // A null profile makes GetClientApi return null, and the result is then null instead
            // of an exception.
            var clientApi = await _apiProvider.GetClientApi(profile);
            return clientApi == null ? null : await clientApi.GetSignedUserInfo();
        }
    }
}
