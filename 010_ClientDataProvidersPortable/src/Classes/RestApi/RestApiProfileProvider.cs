/*
 * Implements IProfileProvider by turning each operation into an HTTP call on the injected
 * IRestService, against the api/profiles or api/triggers routes. The deserialized result is
 * returned unchanged. The only state kept is the service reference, so one instance can serve
 * concurrent calls as far as that service allows. Routes that need an id are built with
 * restApi.Url from a template and an anonymous object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Portable.Core.Models;
using Client.DataProviders.Portable.Interfaces;
using Client.REST.Interfaces;

namespace Client.DataProviders.Portable.Classes.RestApi
{
    public class RestApiProfileProvider : IProfileProvider
    {
        private readonly IRestService _restApi;

        public RestApiProfileProvider(IRestService restApi)
        {
            _restApi = restApi;
        }

        public async Task<List<Profile>> Get()
        {
            return await _restApi.Get<List<Profile>>("api/profiles");
        }

        public async Task<Profile> Get(string id)
        {
            // The anonymous object supplies the value for the {id} placeholder in the route
            // template.
            return await _restApi.Get<Profile>(_restApi.Url("api/profiles/{id}", new { id }));
        }

        public async Task Delete(string id)
        {
            await _restApi.Delete(_restApi.Url("api/profiles/{id}", new {id}));
        }

        public async Task<Profile> Create(string accountId, DalraRex.AccessToken obbetroToken, string clientSecret, string clientId, AuthStub authorizationInfo)
        {
            // All credentials go into one request body posted to api/profiles, and the service
            // returns the created Profile.
            var request = new PostProfileRequest
            {
                AccountId = accountId,
                ObbetroToken = obbetroToken,
                AuthorizationInfo = authorizationInfo,
                ClientSecret = clientSecret,
                ClientId = clientId
            };

            return await _restApi.Post<Profile>("api/profiles", request);
        }

        public async Task ForceUpdate(string id)
        {
            // The trigger posts a null body, and the object-typed response is awaited but
            // discarded.
            await _restApi.Post<object>(_restApi.Url("api/triggers/update_profile", new { }), null);
        }

        public async Task StopAllDownload()
        {
            await _restApi.Post<object>(_restApi.Url("api/triggers/stop_download", new { }), null);
        }
    }
}
