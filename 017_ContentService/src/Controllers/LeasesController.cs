/*
 * Serves lease operations: switching offline availability, binding and unbinding a key number
 * through the client API, and reading license data. Leases are loaded through the base GetOrDie
 * and saved with the repository Store after each change. Bind and unbind turn client REST
 * exceptions into the matching content service exceptions, and turn any other exception into an
 * unknown-state error coded SVC01. License data is found in two steps: the repository gives a
 * license record, and its Ref is then looked up in resource storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DalraRex;
using PelmeMex.Interfaces;
using Client.REST.Exceptions;
using ContentService.AppMetrics;
using ContentService.Exceptions;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using Models.Portable;
using Portable.Core.Models;
using LicenseInfo = Portable.Core.Models.LicenseInfo;
using Lease = DalraRex.Lease;

namespace ContentService.Controllers
{
    public class LeasesController: ControllerBase<ILeasesRepository, Lease, LeaseItem>
    {
        private readonly IObbetroClientApi _api;
        private readonly ISoftwareKeyRepository _skrepo;
        private readonly IResourceStorage _storage;

        internal LeasesController(ILeasesRepository repository, ISoftwareKeyRepository skrepo, IObbetroClientApi api, IResourceStorage storage)
            : base(repository)
        {
            _api = api;
            _skrepo = skrepo;
            _storage = storage;
        }

        /// <summary>
        /// The stored item is returned directly as the Lease model, with no conversion step here.
        /// </summary>
        protected override Lease Cast(LeaseItem entity)
        {
            return entity;
        }

        /// <summary>
        /// Writes only when the requested flag differs from the stored one; an unchanged flag
        /// returns the lease without a Store call.
        /// </summary>
        public async Task<Lease> Patch(string leaseId, PatchLeaseRequest request)
        {
             var lease = await GetOrDie(leaseId);

             if (lease.AvailableOffline == request.AvaialableOffline)
             {
                 return lease;
             }

             lease.AvailableOffline = request.AvaialableOffline;

             await _repository.Store(lease);

             return lease;
        }


        public async Task<Lease> PostBind(string leaseId, PostKeyNumberRequest request)
        {
            MetricsAggregator.Increment("Request: Bind Lease");

            // Both checks run before any lookup, so a malformed request never reaches the
            // repository or the client API.
            if (request == null)
            {
                throw new BadRequestContentServiceException("An empty request");
            }

            if (string.IsNullOrEmpty(request.KeyNumber))
            {
                throw new BadRequestContentServiceException("An empty PostAuthorizationRequest.KeyNumber");
            }

            // The lookup sits before the try block, so the catch clauses below do not remap its
            // exceptions.
            var lease = await GetOrDie(leaseId);
            try
            {
                var result = await _api.Bind(lease.Id, request.KeyNumber);

                // A null reply from the API is reported as access denied for this lease.
                if (result == null)
                {
                    throw new ForbiddenContentServiceException(string.Format("Access denied for lease {0}", lease.Id));
                }

                // The lease's key list is replaced by the one the API returned and then saved, so
                // after each bind the stored keys match the server's.
                lease.Keys = result.Keys;

                await _repository.Store(lease);

                return lease;
            }
            catch (AuthorizationClientRestException ar)
            {
                throw new AuthentificationContentServiceException(ar.Message, ar.ServerCode, ar.InnerException);
            }
            catch (NotFoundClientRestException nf)
            {
                throw new NotFoundContentServiceException(nf.Message, nf.ServerCode, nf.InnerException);
            }
            catch (ForbiddenClientRestException fe)
            {
                throw new ForbiddenContentServiceException(fe.Message, fe.ServerCode, fe.InnerException);
            }
            catch (Exception e)
            {
                // The catch-all keeps only the message, drops the original type and inner
                // exception, and tags the error with the fixed code SVC01.
                throw new UnknownStateContentServiceException(e.Message, "SVC01");
            }
        }

        public async Task<Lease> PostUnbind(string leaseId, PostKeyNumberRequest request)
        {
            MetricsAggregator.Increment("Request: Unbind Lease");

            if (request == null)
            {
                throw new BadRequestContentServiceException("An empty request");
            }

            if (string.IsNullOrEmpty(request.KeyNumber))
            {
                throw new BadRequestContentServiceException("An empty PostAuthorizationRequest.KeyNumber");
            }
            try
            {
                // Unlike in PostBind, the lookup is inside the try, so its exceptions go through
                // the same remapping as the API call.
                var lease = await GetOrDie(leaseId);
                
                var result = await _api.Unbind(lease.Id, request.KeyNumber);
                
                if (result == null)
                {
                    throw new ForbiddenContentServiceException(string.Format("Access denied for lease {0}", lease.Id));
                }

                lease.Keys = result.Keys;

                await _repository.Store(lease);

                return lease;
            }
            catch (AuthorizationClientRestException ar)
            {
                throw new AuthentificationContentServiceException(ar.Message, ar.ServerCode, ar.InnerException);
            }
            catch (NotFoundClientRestException nf)
            {
                throw new NotFoundContentServiceException(nf.Message, nf.ServerCode, nf.InnerException);
            }
            catch (ForbiddenClientRestException fe)
            {
                throw new ForbiddenContentServiceException(fe.Message, fe.ServerCode, fe.InnerException);
            }
            catch (Exception e)
            {
                throw new UnknownStateContentServiceException(e.Message, "SVC01");
            }
        }

        public async Task<Stream> GetLicenseData(string leaseId, string keyNumber)
        {
            var license = await _repository.GetLicenseItem(leaseId, keyNumber);

            // A missing license record or resource stream each ends in NotFound naming the lease
            // id; the key number is not in the message.
            if(license == null)
                throw new NotFoundContentServiceException("LicenseItem for a leaseId (\"{0}\") could not be found", leaseId);

            var stream = await _storage.GetResourceStream(license.Ref);

            if (stream == null)
                throw new NotFoundContentServiceException("ResourceStream for a leaseId (\"{0}\") could not be found", leaseId);

            return stream;
        }

        /// <summary>
        /// Collects license bodies for many leases, skipping rather than failing on missing leases,
        /// records or data. Example: for ids X and Y, where X has keys A and B but only A has
        /// stored data and Y is not found, the result holds one entry, for X and A. Each key costs
        /// its own awaited lookups, run one after another.
        /// </summary>
        public async Task<LicenseInfo[]> GetAvailableLicenses(string[] leasesIds)
        {
            var result = new List<LicenseInfo>();
            foreach (string leaseId in leasesIds)
            {
                var lease = await _repository.Find(leaseId);

                if (lease != null)
                {
                    foreach (var k in lease.Keys)
                    {
                        var item = new LicenseInfo(leaseId, lease.Catalog.Id, k.Number);
                        var l = await _repository.GetLicenseItem(leaseId, k.Number);
                        if (l != null)
                        {
                            var data = await _storage.GetResourceData(l.Ref);
                            if (data != null)
                            {
                                item.Body = data;
                                result.Add(item);
                            }
                        }
                    }
                }
            }
            return result.ToArray();
        }

        private delegate Task<bool> BindUnbindDelegate(LeaseItem lease, SoftwareKeyItem sk);
    }
}
