/*
 * Maps lease operations onto REST calls through one injected service, returning whatever the
 * service yields for the requested type. Most methods fill a route template through Url with an
 * anonymous object holding the placeholder values. No state is kept beyond the service reference,
 * so calls need no particular order.
 */
namespace Client.DataProviders.Portable.Classes.RestApi
{
    using DalraRex;
    using Client.DataProviders.Portable.Interfaces;
    using Client.REST.Interfaces;
    using global::Portable.Core.Models;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class RestApiLeaseProvider : ILeaseProvider
    {
        private readonly IRestService _restApi;

        public RestApiLeaseProvider(IRestService restApi)
        {
            _restApi = restApi;
        }

        /// <summary>
        /// The list route has no placeholders, so an empty anonymous object is passed.
        /// </summary>
        public async Task<IEnumerable<Lease>> Get()
            => await _restApi.Get<IEnumerable<Lease>>(_restApi.Url("api/leases", new { }));

        public async Task<Lease> Get(string leaseId)
            => await _restApi.Get<Lease>(_restApi.Url("api/leases/{leaseId}", new { leaseId }));

        /// <summary>
        /// The PATCH body carries only the offline flag taken from state.
        /// </summary>
        public async Task<Lease> SetLeaseAvailable(string leaseId, bool state)
        {
            var payload = new PatchLeaseRequest
            {
                AvaialableOffline = state
            };

            return await _restApi
                .Patch<Lease>(_restApi.Url("api/leases/{leaseId}", new { leaseId }), payload);
        }

        /// <summary>
        /// Returns raw bytes rather than a Lease; both arguments fill route placeholders.
        /// </summary>
        public async Task<byte[]> GetLicense(string leaseId, string keyNumber)
            => await _restApi.GetBytes(_restApi.Url("api/leases/{leaseId}/license/{keyNumber}",
                new { leaseId, keyNumber }));

        /// <summary>
        /// Bind and Unbind send the same body shape and differ only in the route suffix.
        /// </summary>
        public async Task<Lease> Bind(string leaseId, string keySn)
        {
            var payload = new PostKeyNumberRequest
            {
                KeyNumber = keySn
            };

            return await _restApi
                .Post<Lease>(_restApi.Url("api/leases/{leaseId}/bind", new { leaseId }), payload);
        }

        public async Task<Lease> Unbind(string leaseId, string keyNumber)
        {
            var payload = new PostKeyNumberRequest
            {
                KeyNumber = keyNumber
            };

            return await _restApi
                .Post<Lease>(_restApi.Url("api/leases/{leaseId}/unbind", new { leaseId }), payload);
        }

        /// <summary>
        /// Sends all ids in one request; the path skips Url because it has no placeholders.
        /// </summary>
        public async Task<LicenseInfo[]> GetAvailableLicenses(string[] leasesIds)
        {
            var payload = new PostLicensesBatchRequest
            {
                LeasesIds = leasesIds
            };

            return await _restApi.Post<LicenseInfo[]>("api/available_licenses", payload);
        }
    }
}
