/*
 * Exposes catalogs over Web API: one action lists the catalogs and the other returns the one for
 * catalogId, both delegating to the CatalogController obtained through
 * WebServer.GetServiceReference(this).Controllers. Both use the same metrics counter name, so list
 * and single lookups are counted together, and both turn NotFoundContentServiceException into a
 * 404 carrying the packed message.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using DalraRex;
using ContentService.AppMetrics;
using ContentService.Controllers;
using ContentService.Exceptions;
using ContentService.Portable.Entities;
using ContentService.WebApplication.WebApi.Tags;

namespace ContentService.WebApplication.WebApi
{
    [AuthorizedUser]
    public class CatalogController : ApiController
    {
        public async Task<IEnumerable<Catalog>> Get()
        {
            MetricsAggregator.Increment("Controller: Catalog Get");
            try
            {
                ContentService.Controllers.CatalogController controller = await WebServer.GetServiceReference(this).Controllers.GetCatalogController();
                return await controller.Get();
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

        public async Task<Catalog> Get(string catalogId)
        {
            MetricsAggregator.Increment("Controller: Catalog Get");
            try
            {
                ContentService.Controllers.CatalogController controller = await WebServer.GetServiceReference(this).Controllers.GetCatalogController();
                // If this lookup throws NotFoundContentServiceException, the caller gets 404 with
                // the packed message as its reason phrase; any other failure propagates unchanged.
                return await controller.Get(catalogId);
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
