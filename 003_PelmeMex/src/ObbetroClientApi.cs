/*
 * Wraps authenticated client REST calls for leases, bundles, software keys, licenses, storage
 * files, activation codes and usage logs. Most methods build a request with RestFor<T>.To on a
 * route from ObbetroApi.Router, add account and token headers from the injected provider,
 * optionally attach a body object, and await Get or Post. Bind and Unbind make two calls in order:
 * a Post that changes the lease, then a Get that re-reads it. GetSignedUserInfo sends only the
 * token header.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalraRex;
using PelmeMex.Interfaces;
using PelmeMex.Requests;
using Client.REST;

namespace PelmeMex
{
    internal class ObbetroClientApi : ObbetroPublicApi, IObbetroClientApi
    {
        /// <summary>
        /// Account and Token are read from this provider on every request, so each call sends
        /// whatever values it holds at that moment rather than values captured in the constructor.
        /// </summary>
        private readonly IAuthDataProvider auth;

        public ObbetroClientApi(IAuthDataProvider authProvider)
        {
            auth = authProvider;
        }
        
        public async Task<IEnumerable<Lease>> GetLeases()
        {
            return await RestFor<IList<Lease>>.To(ObbetroApi.Router.ClientLeases())
                .With(ObbetroApi.Header(auth.Account))
                .With(ObbetroApi.Header(auth.Token))
                .Get();
        }

        /// <summary>
        /// The Post response is discarded. The lease is then fetched again by the same id, so the
        /// caller receives the lease as stored after binding the key number.
        /// </summary>
        public async Task<Lease> Bind(string leaseId, string keyNumber)
        {
            await RestFor<Lease>.To(ObbetroApi.Router.Bind(leaseId))
                .With(ObbetroApi.Header(auth.Account))
                .With(ObbetroApi.Header(auth.Token))
                .With(new PostKeyNumber { KeyNumber = keyNumber })
                .Post();
            
            return await RestFor<Lease>.To(ObbetroApi.Router.ClientLease(leaseId))
                .With(ObbetroApi.Header(auth.Account))
                .With(ObbetroApi.Header(auth.Token))
                .Get();
        }

        /// <summary>
        /// Mirrors Bind on the unbind route. The Post result is ignored, and the follow-up Get
        /// returns the lease as it stands after the key number is removed.
        /// </summary>
        public async Task<Lease> Unbind(string leaseId, string keyNumber)
        {
            await RestFor<Lease>.To(ObbetroApi.Router.Unbind(leaseId))
                .With(ObbetroApi.Header(auth.Account))
                .With(ObbetroApi.Header(auth.Token))
                .With(new PostKeyNumber { KeyNumber = keyNumber })
                .Post();
            
            return await RestFor<Lease>.To(ObbetroApi.Router.ClientLease(leaseId))
                .With(ObbetroApi.Header(auth.Account))
                .With(ObbetroApi.Header(auth.Token))
                .Get();
        }
        
        public async Task<IEnumerable<Bundle>> GetBundles()
        {
            return await RestFor<IList<Bundle>>.To(ObbetroApi.Router.Bundles())
                .With(ObbetroApi.Header(auth.Account))
                .With(ObbetroApi.Header(auth.Token))
                .Get();
        }
        
        /// <summary>
        /// The returned ResourceRef can be passed to GetStorageFile, which uses its Id to look up
        /// the stored file.
        /// </summary>
        public async Task<ResourceRef> GenerateLicense(string leaseId, string keyNumber)
        {
            return await RestFor<ResourceRef>.To(ObbetroApi.Router.License(leaseId))
                .With(ObbetroApi.Header(auth.Account))
                .With(ObbetroApi.Header(auth.Token))
                .With(new PostKeyNumber { KeyNumber = keyNumber })
                .Post();
        }

        public async Task<IEnumerable<SoftwareKey>> GetKeys()
        {
            return await RestFor<IList<SoftwareKey>>.To(ObbetroApi.Router.ClientKeys())
                .With(ObbetroApi.Header(auth.Account))
                .With(ObbetroApi.Header(auth.Token))
                .Get();
        }

        public async Task<SoftwareKey> GetKey(string keyId)
        {
            return await RestFor<SoftwareKey>.To(ObbetroApi.Router.ClientKey(keyId))
                .With(ObbetroApi.Header(auth.Account))
                .With(ObbetroApi.Header(auth.Token))
                .Get();
        }

        public async Task<SoftwareKey> CreateKey(string deviceId, string deviceName)
        {
            var request = new PostKeyData
            {
                DeviceId = deviceId,
                DeviceName = deviceName
            };

            // Uses the same ClientKeys route as GetKeys. Posting the device id and name to it
            // returns a single created SoftwareKey instead of a list.
            return await RestFor<SoftwareKey>.To(ObbetroApi.Router.ClientKeys())
                .With(ObbetroApi.Header(auth.Account))
                .With(ObbetroApi.Header(auth.Token))
                .With(request)
                .Post();
        }

        public async Task<StorageFile> GetStorageFile(ResourceRef resource)
        {
            // Only resource.Id is used. A null resource throws NullReferenceException here, before
            // any request is made.
            return await RestFor<StorageFile>.To(ObbetroApi.Router.StorageInfo(resource.Id))
                .With(ObbetroApi.Header(auth.Account))
                .With(ObbetroApi.Header(auth.Token))
                .Get();
        }

        public async Task<PackageCode> ActivateCode(string code)
        {
            return await RestFor<PackageCode>.To(ObbetroApi.Router.ActivationPackageCodes())
                .With(ObbetroApi.Header(auth.Account))
                .With(ObbetroApi.Header(auth.Token))
                .With(new PostActivationCode { Code = code })
                .Post();
        }
        
        public async Task<string> GetSignedUserInfo()
        {
            // Unlike the other calls, this one sends no account header. The response is read as a
            // plain string.
            return await RestFor<string>.To(ObbetroApi.Router.SignedUserInfo())
                .With(ObbetroApi.Header(auth.Token))
                .Get();
        }
        
        public async Task SendCatalogUsageBatch(IEnumerable<CatalogUsageLog> usageLogs)
        {
            // ToArray enumerates the logs once into the body. The response is typed as Nothing, so
            // the method only signals completion.
            await RestFor<Nothing>.To(ObbetroApi.Router.UsageCatalogBatch())
                .With(ObbetroApi.Header(auth.Account))
                .With(ObbetroApi.Header(auth.Token))
                .With(usageLogs.ToArray())
                .Post();
        }
    }
}
