/*
 * Records usage statistics. Two actions mark the start and stop of catalog usage for the signed-in
 * account; the third logs vendor details about the client platform. Start and stop resolve the
 * account from the session context and pass control to that account's catalog usage controller.
 * The vendor action has no token check and uses a controller obtained without an account. All
 * three accept only POST and return no body, so success answers 204.
 */
using System.Threading.Tasks;
using System.Web.Http;
using DalraRex;
using ContentService.AppMetrics;
using ContentService.WebApplication.WebApi.Tags;
using Portable.Core.Models;

namespace ContentService.WebApplication.WebApi
{
    public class StatUsageTrackerController : ApiController
    {
        [AuthorizedUser]
        [ActionName("usage_start")]
        [AcceptVerbs("POST")]
        public async Task PostCatalogUsageStart([FromBody] PostStatUsageStartRequest request)
        {
            MetricsAggregator.Increment("Controller: Statistics Usage Start");

            // A null body or an empty Uri gets a bare 400 with no reason phrase. Title is not
            // checked and is passed on as it is, even if null.
            if (request == null || string.IsNullOrEmpty(request.Uri))
            {
                throw new HttpResponseException(new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.BadRequest));
            }

            Portable.Entities.SessionContext context = await WebServer.GetClientSessionContext(this);

            Controllers.StatCatalogUsageController controller =
                await WebServer.GetServiceReference(this).Controllers.GetCatalogUsageController(context.AccountId);

            // Only Uri and Title from the request are forwarded.
            await controller.PostStart(request.Uri, request.Title);
        }

        [AuthorizedUser]
        [ActionName("usage_stop")]
        [AcceptVerbs("POST")]
        public async Task PostCatalogUsageStop()
        {
            MetricsAggregator.Increment("Controller: Statistics Usage Stop");

            Portable.Entities.SessionContext context = await WebServer.GetClientSessionContext(this);

            Controllers.StatCatalogUsageController controller =
                await WebServer.GetServiceReference(this).Controllers.GetCatalogUsageController(context.AccountId);

            // Stop takes no body. What gets closed is decided by the account's controller, not by
            // this request.
            await controller.PostStop();
        }

        [ActionName("vendor")]
        [AcceptVerbs("POST")]
        public async Task PostVendorUsage([FromBody] VendorUsageLog vendor)
        {
            // The check comes before the metric increment, so rejected vendor posts are not
            // counted. Every other action here counts first.
            if (vendor == null || string.IsNullOrEmpty(vendor.OS))
            {
                throw new HttpResponseException(new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.BadRequest));
            }

            MetricsAggregator.Increment("Controller: Statistics Vendor Info");

            Controllers.StatVendorUsageController controller = await WebServer.GetServiceReference(this).Controllers.GetVendorUsageController();
            await controller.PostVendor(vendor);
        }
    }
}
