/*
 * Lists the calling account's software keys or fetches one by its number. Both actions resolve the
 * account from the client session context, get that account's keys controller from the service,
 * and delegate to it. NotFoundContentServiceException becomes 404 with the packed message, and
 * other exceptions pass through unchanged. The class-level AuthorizedUser means every action first
 * needs a valid X-Access-Token header.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using DalraRex;
using ContentService.AppMetrics;
using ContentService.Exceptions;
using ContentService.WebApplication.Properties;
using ContentService.WebApplication.WebApi.Tags;

namespace ContentService.WebApplication.WebApi
{
    [AuthorizedUser]
    public class SoftwareKeysController : ApiController
    {
        public async Task<IEnumerable<SoftwareKey>> Get()
        {
            MetricsAggregator.Increment("Controller: SoftwareKey Get");

            try
            {
                // The session context is awaited first to get the AccountId, then the controller
                // for that account. A not-found from either step, or from Get, lands in the catch
                // below.
                Controllers.KeysController controller = await WebServer.GetServiceReference(this).Controllers.GetKeysController((await WebServer.GetClientSessionContext(this)).AccountId);

                return await controller.Get();
            }
            catch (NotFoundContentServiceException exception)
            {
                throw new HttpResponseException(
                                new HttpResponseMessage(HttpStatusCode.NotFound)
                                {
                                    ReasonPhrase = exception.CreatePackedServerMessage()
                                });
            }
        }

        /// <summary>
        /// keyNumber is a simple type, so Web API binds it from the route or the query string. A
        /// key absent for this account comes back as 404.
        /// </summary>
        public async Task<SoftwareKey> Get(string keyNumber)
        {
            MetricsAggregator.Increment("Controller: SoftwareKey Get");

            try
            {
                Controllers.KeysController controller = await WebServer.GetServiceReference(this).Controllers.GetKeysController((await WebServer.GetClientSessionContext(this)).AccountId);

                // The controller is resolved per account, so a number is looked up only among that
                // account's keys.
                return await controller.Get(keyNumber);
            }
            catch (NotFoundContentServiceException exception)
            {
                throw new HttpResponseException(
                                new HttpResponseMessage(HttpStatusCode.NotFound)
                                {
                                    ReasonPhrase = exception.CreatePackedServerMessage()
                                });
            }
        }
    }
}
