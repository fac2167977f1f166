/*
 * Handles per-lease actions that take a key number: downloading license data as a binary stream,
 * and binding or unbinding a key to a lease. Every action resolves the service, awaits the client
 * session and obtains the leases controller for the session's account before calling it. Bind and
 * unbind translate five service exception types into HTTP errors carried by HttpResponseException,
 * with the packed server message as the reason phrase. The license download maps only not-found,
 * to 404.
 */
using ContentService.AppMetrics;

namespace ContentService.WebApplication.WebApi
{
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;
    using DalraRex;
    using Exceptions;
    using Helpers;
    using Tags;
    using global::Portable.Core.Models;

    [AuthorizedUser]
    public class LeasesDataController : ApiController
    {
        // GET api/leasesdata/5/license
        [ActionName("license")]
        [AcceptVerbs("GET")]
        public async Task<HttpResponseMessage> License(string leaseId, string keyNumber)
        {
            // Each of the three actions increments its own counter before any work, so failed
            // requests are counted too.
            MetricsAggregator.Increment("Controller: Leases License");
            try
            {
                var service = WebServer.GetServiceReference(this);
                var session = await WebServer.GetClientSessionContext(this);
                var controller = await service.Controllers.GetLeasesController(session.AccountId);
                // The stream comes from the leases controller and this method does not dispose it.
                // It is handed on to RangedStream.MakeStreamResponseFrom together with the
                // incoming Request and a fixed application/octet-stream media type, and that
                // helper's response is returned unchanged.
                Stream content = await controller.GetLicenseData(leaseId, keyNumber);
                return await RangedStream.MakeStreamResponseFrom(Request, content, "application/octet-stream");
            }
            catch (NotFoundContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
        }

        // POST api/leasesdata/5/bind
        [ActionName("bind")]
        [AcceptVerbs("POST")]
        public async Task<Lease> PostBind(string leaseId, [FromBody] PostKeyNumberRequest request)
        {
            MetricsAggregator.Increment("Controller: Leases Bind");
            try
            {
                var service = WebServer.GetServiceReference(this);
                var session = await WebServer.GetClientSessionContext(this);
                var controller = await service.Controllers.GetLeasesController(session.AccountId);
                // leaseId comes from the route and request carries the key number; both go to the
                // leases controller as bound.
                return await controller.PostBind(leaseId, request);
            }
            catch (AuthentificationContentServiceException exception)
            {
                // Mapping for bind: authentication failure gives 401, bad request 400, not found
                // 404, and both forbidden and unknown-state failures give 403, so only the reason
                // phrase distinguishes those last two.
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Unauthorized)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
            catch (BadRequestContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
            catch (NotFoundContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
            catch (ForbiddenContentServiceException exception)
            {
                // This handler and the next name System.Net.HttpStatusCode in full, which is the
                // same enum the other handlers reach through the using directive.
                throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.Forbidden)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
            catch (UnknownStateContentServiceException exception)
            {
                // An unknown state is reported as 403 here, the same status as an explicit
                // forbidden error.
                throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.Forbidden)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
        }

        // POST api/leasesdata/5/unbind
        [ActionName("unbind")]
        [AcceptVerbs("POST")]
        public async Task<Lease> PostUnBind(string leaseId, [FromBody] PostKeyNumberRequest request)
        {
            MetricsAggregator.Increment("Controller: Leases Unbind");
            try
            {
                var service = WebServer.GetServiceReference(this);
                var session = await WebServer.GetClientSessionContext(this);
                var controller = await service.Controllers.GetLeasesController(session.AccountId);
                // Unbind mirrors bind step for step, calling PostUnbind instead. Its
                // exception-to-status mapping is identical, so a change to one action's mapping
                // should be checked against the other.
                return await controller.PostUnbind(leaseId, request);
            }
            catch (AuthentificationContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Unauthorized)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
            catch (BadRequestContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
            catch (NotFoundContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
            catch (ForbiddenContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.Forbidden)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
            catch (UnknownStateContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.Forbidden)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
        }
    }
}
