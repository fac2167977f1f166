/*
 * Serves a POST action that takes a batch of lease ids and returns license info for them, scoped
 * to the calling session's account. A null body is rejected with 400 before any service lookup. A
 * not-found failure from the leases controller becomes a 404 whose reason phrase carries the
 * packed server message.
 */
using ContentService.AppMetrics;

namespace ContentService.WebApplication.WebApi
{
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;
    using Exceptions;
    using Tags;
    using WebApplication.Properties;
    using global::Portable.Core.Models;

    [AuthorizedUser]
    public class LeasesBatchDataController : ApiController
    {
        [ActionName("available_licenses")]
        [AcceptVerbs("POST")]
        public async Task<LicenseInfo[]> PostAvailableLicenses([FromBody] PostLicensesBatchRequest request)
        {
            MetricsAggregator.Increment("Controller: Leases Batch Licenses");
            try
            {
                // A missing body binds to null. The 400 thrown here is an HttpResponseException,
                // so the not-found catch below does not intercept it and it reaches the client as
                // is.
                if (request == null)
                {
                    throw new HttpResponseException(
                        new HttpResponseMessage(HttpStatusCode.BadRequest)
                        {
                            ReasonPhrase = new BadRequestContentServiceException(Strings.ErrorRequestIsEmpty).CreatePackedServerMessage(),
                        });
                }
                var service = WebServer.GetServiceReference(this);
                var session = await WebServer.GetClientSessionContext(this);
                var controller = await service.Controllers.GetLeasesController(session.AccountId);
                return await controller.GetAvailableLicenses(request.LeasesIds);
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
