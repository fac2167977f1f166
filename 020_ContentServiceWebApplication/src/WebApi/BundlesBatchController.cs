/*
 * Serves two batch POST actions: one resolves the available bundles for a list of catalog IDs, the
 * other the signatures for a list of bundle IDs. Each action counts the call under its own metric
 * name, rejects an empty body with 400, then passes the ID array to the service's bundles
 * controller. A not-found error from the service becomes 404 with its packed message, and other
 * exceptions propagate.
 */
using System.Threading.Tasks;
using System.Web.Http;

using DalraRex;

namespace ContentService.WebApplication.WebApi
{
    using System;
    using System.Net.Http;

    using AppMetrics;
    using ContentService.WebApplication.Properties;

    using global::Portable.Core.Models;

    using Exceptions;

    public class BundlesBatchController : ApiController
    {
        // методы вычисления доступных каталогов и версий для них
        // POST: api/available_bundles 
        // Request: catalogIds[]  
        // Responce: [InfoBundle]
        [ActionName("available_bundles")]
        public async Task<Bundle[]> PostAvailableBundles([FromBody]PostBundlesBatchRequest request)
        {
            MetricsAggregator.Increment("Controller: Bundles Batch Get");

            try
            {
                // A missing body arrives as null. The HttpResponseException thrown here is not one
                // of the caught types, so it leaves the method as a 400 with the packed
                // empty-request message.
                if (request == null)
                {
                    var message = new BadRequestContentServiceException(Strings.ErrorRequestIsEmpty);
                    var exception = new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest)
                    {
                        ReasonPhrase = message.CreatePackedServerMessage(),
                    });
                    throw exception;
                }

                var controller = await WebServer.GetServiceReference(this).Controllers.GetBundlesController();
                // Only CatalogIds is passed on, and its content, including a null or empty array,
                // is left to the bundles controller.
                return await controller.GetAvailableBundles(request.CatalogIds);
            }
            catch (NotFoundContentServiceException ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.NotFound)
                {
                    ReasonPhrase = ex.CreatePackedServerMessage(),
                });
            }
        }

        // POST: api/available_signatures
        // Request: bundleIds[] 
        // Responce: SignaturesInfo[]
        [ActionName("available_signatures")]
        public async Task<SignatureInfo[]> PostAvailableSignatures([FromBody]PostSignaturesBatchRequest request)
        {
            MetricsAggregator.Increment("Controller: Bundles Signatures Batch Get");

            try
            {
                // This follows the same empty-body rule as the bundles action, so both actions
                // return the same 400 message.
                if (request == null)
                {
                    var message = new BadRequestContentServiceException(Strings.ErrorRequestIsEmpty);
                    var exception = new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest)
                    {
                        ReasonPhrase = message.CreatePackedServerMessage(),
                    });
                    throw exception;
                }

                var controller = await WebServer.GetServiceReference(this).Controllers.GetBundlesController();
                return await controller.GetAvailableSignatures(request.BundleIds);
            }
            catch (NotFoundContentServiceException ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.NotFound)
                {
                    ReasonPhrase = ex.CreatePackedServerMessage(),
                });
            }
        }
    }
}
