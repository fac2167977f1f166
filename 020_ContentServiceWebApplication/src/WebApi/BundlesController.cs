/*
 * Exposes the bundles of a catalog, either as a listing or as one bundle fetched by ID, through
 * the service's bundles controller. Both overloads increment the same metric, so listings and
 * single fetches are counted together.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;

using DalraRex;

namespace ContentService.WebApplication.WebApi
{
    using System;
    using System.Net.Http;

    using AppMetrics;

    using ContentService.Exceptions;

    public class BundlesController : ApiController
    {
        // SELECT /api/catalog/{catalogId}/bundles
        // RESPONSES
        // 200 OK   
        public async Task<IEnumerable<Bundle>> Get(string catalogId)
        {
            MetricsAggregator.Increment("Controller: Bundles Get");

            // No exceptions are mapped in this overload, so a not-found error from the listing is
            // not turned into 404 here, unlike in the single-bundle overload.
            var controller = await WebServer.GetServiceReference(this).Controllers.GetBundlesController();
            var bundles = await controller.FindByCatalogId(catalogId);
            return bundles; 
        }

        // SELECT /api/catalog/{catalogId}/bundles/{bundleId}
        // RESPONSES
        // 200 OK               
        // 404 Not Found        
        public async Task<Bundle> Get(string catalogId, string bundleId)
        {
            MetricsAggregator.Increment("Controller: Bundles Get");

            try
            {
                var controller = await WebServer.GetServiceReference(this).Controllers.GetBundlesController();
                return await controller.GetThatBundle(catalogId, bundleId);
            }
            catch (NotFoundContentServiceException ex)
            {
                // Only a not-found error becomes 404, and other service errors propagate.
                throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.NotFound)
                {
                    ReasonPhrase = ex.CreatePackedServerMessage(),
                });
            }
        }
    }
}
