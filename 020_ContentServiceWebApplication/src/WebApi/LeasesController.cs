/*
 * Exposes lease listing, single-lease lookup and lease patching for the caller's account. Each
 * action counts a metric, resolves the service reference and the client session, then asks the
 * service for a leases controller keyed by the session's account id and forwards the call to it.
 * Only NotFoundContentServiceException is translated, into a 404 carrying the packed message in
 * the reason phrase; any other exception leaves the action unchanged.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using DalraRex;
using ContentService.AppMetrics;
using ContentService.Exceptions;
using ContentService.WebApplication.WebApi.Tags;
using Portable.Core.Models;

namespace ContentService.WebApplication.WebApi
{
    [AuthorizedUser]
    public class LeasesController : ApiController
    {
        public async Task<IEnumerable<Lease>> Get()
        {
            // Both Get overloads increment the same counter name, so list reads and single-item
            // reads are counted together.
            MetricsAggregator.Increment("Controller: Leases Get");
            try
            {
                var service = WebServer.GetServiceReference(this);
                var session = await WebServer.GetClientSessionContext(this);
                // The session must be awaited first because its AccountId selects which account's
                // leases controller is returned.
                var controller = await service.Controllers.GetLeasesController(session.AccountId);
                return await controller.Get();
            }
            catch (NotFoundContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
        }

        public async Task<Lease> Get(string leaseId)
        {
            MetricsAggregator.Increment("Controller: Leases Get");
            try
            {
                var service = WebServer.GetServiceReference(this);
                var session = await WebServer.GetClientSessionContext(this);
                var controller = await service.Controllers.GetLeasesController(session.AccountId);
                return await controller.Get(leaseId);
            }
            catch (NotFoundContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
        }

        /// <summary>
        /// The lease id and bound body are handed to the leases controller as they arrive, so
        /// validation of the patch, including an empty body bound as null, is left to that
        /// controller.
        /// </summary>
        public async Task<Lease> Patch(string leaseId, [FromBody] PatchLeaseRequest request)
        {
            MetricsAggregator.Increment("Controller: Leases Patch");

            try
            {
                var service = WebServer.GetServiceReference(this);
                var session = await WebServer.GetClientSessionContext(this);
                var controller = await service.Controllers.GetLeasesController(session.AccountId);
                return await controller.Patch(leaseId, request);
            }
            catch (NotFoundContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
        }
    }
}
