/*
 * Provides maintenance endpoints that do not go through a client session: a plain-text metrics
 * dump, a list of worker states, token invalidation and a ping. Each action increments a counter
 * and resolves the service reference. For all but ping it then obtains the maintenance controller
 * from the service before calling it. None of the actions catches exceptions.
 */
using ContentService.AppMetrics;

namespace ContentService.WebApplication.WebApi
{
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using System.Web.Http;
    using global::Portable.Core.Models;

    public class MaintanceController : ApiController
    {
        // GET: metrics
        [ActionName("metrics")]
        public async Task<HttpResponseMessage> GetMetrics()
        {
            MetricsAggregator.Increment("Controller: Metrics");
            var service = WebServer.GetServiceReference(this);
            var maintanceController = await service.Controllers.GetMaintanceController();
            var response = new HttpResponseMessage(HttpStatusCode.OK);
            var metrics = await maintanceController.GetMetricsDump();
            // The dump object is rendered with ToString and sent as text/plain in UTF-8, so the
            // body format is whatever that ToString produces.
            response.Content = new StringContent(metrics.ToString());
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/plain")
            {
                CharSet = "utf-8"
            };
            return response;
        }

        // GET: downloads
        [ActionName("downloads")]
        public async Task<List<WorkerStateInfo>> GetWorkers()
        {
            MetricsAggregator.Increment("Controller: Workers");
            var service = WebServer.GetServiceReference(this);
            var maintanceController = await service.Controllers.GetMaintanceController();
            return await maintanceController.GetWorkersInfo();
        }

        // POST: invalidate_tokens
        [ActionName("invalidate_tokens")]
        public async Task<HttpResponseMessage> InvalidateTokens()
        {
            MetricsAggregator.Increment("Controller: Invalidate Tokens");
            var service = WebServer.GetServiceReference(this);
            var maintanceController = await service.Controllers.GetMaintanceController();
            await maintanceController.InvalidateTokens();
            // Returns 204 with no body once invalidation finishes. With no verb attribute, Web API
            // convention routes this action to POST.
            return new HttpResponseMessage(HttpStatusCode.NoContent);
        }

        // GET: ping
        [ActionName("ping")]
        public async Task<HttpResponseMessage> Ping()
        {
            MetricsAggregator.Increment("Controller: Ping");
            var service = WebServer.GetServiceReference(this);
            // Only the service itself is awaited here, with no maintenance controller, and success
            // is signalled by an empty 204.
            await service.Ping();
            return new HttpResponseMessage(HttpStatusCode.NoContent);
        }
    }
}
