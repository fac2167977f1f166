/*
 * Serves a catalog's cover image: GET streams it and HEAD only reports whether it exists. Both
 * actions share the action name cover and are told apart by HTTP verb. Both use the
 * CatalogController reached through WebServer.GetServiceReference(this), and a
 * NotFoundContentServiceException becomes 404 with the packed message as reason phrase.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using ContentService.AppMetrics;
using ContentService.Controllers;
using ContentService.Exceptions;
using ContentService.WebApplication.WebApi.Helpers;

namespace ContentService.WebApplication.WebApi
{
    public class CatalogDataController : ApiController
    {
        [ActionName("cover")]
        [AcceptVerbs("GET")]
        public async Task<HttpResponseMessage> GetCover(string catalogId)
        {
            MetricsAggregator.Increment("Controller: Catalog GetCover");
            try
            {
                ContentService.Controllers.CatalogController controller = await WebServer.GetServiceReference(this).Controllers.GetCatalogController();
                Stream fileData = await controller.GetCoverOf(catalogId);
                
                // The media type is fixed to image/png, whatever bytes the stream holds.
                return await RangedStream.MakeStreamResponseFrom(Request, fileData, "image/png");
            }
            catch (NotFoundContentServiceException exception)
            {
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage()
                };

                throw new HttpResponseException(response);
            }
        }

        [ActionName("cover")]
        [AcceptVerbs("HEAD")]
        public async Task<HttpResponseMessage> IsCoverExists(string catalogId)
        {
            MetricsAggregator.Increment("Controller: Catalog IsCoverExists");
            try
            {
                ContentService.Controllers.CatalogController controller = await WebServer.GetServiceReference(this).Controllers.GetCatalogController();
                bool isExists = await controller.IsCoverExists(catalogId);
                // The answer is the status code alone: 200 when the cover exists and 404 when it
                // does not, with no content. A not-found exception also gives 404 but with a
                // reason phrase set, so clients can tell the two cases apart by it.
                return new HttpResponseMessage((isExists) ? HttpStatusCode.OK : HttpStatusCode.NotFound);
            }
            catch (NotFoundContentServiceException exception)
            {
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage()
                };

                throw new HttpResponseException(response);
            }
        }
    }
}
