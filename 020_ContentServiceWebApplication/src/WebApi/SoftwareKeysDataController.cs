/*
 * Serves the raw data of one software key as a download with byte-range support. After the
 * AuthorizedUser token check, it resolves the account's keys controller, gets the key's data
 * stream and passes it to MakeStreamResponseFrom. That call may answer 200, 206 or 416, and a
 * missing key becomes 404.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Tracing;
using DalraRex;
using ContentService.AppMetrics;
using ContentService.Exceptions;
using ContentService.WebApplication.Properties;
using ContentService.WebApplication.WebApi.Helpers;
using ContentService.WebApplication.WebApi.Tags;

namespace ContentService.WebApplication.WebApi
{
    [AuthorizedUser]
    public class SoftwareKeysDataController : ApiController
    {
        [ActionName("data")]
        public async Task<HttpResponseMessage> GetKeyData(string keyNumber)
        {
            MetricsAggregator.Increment("Controller: SoftwareKey GetData");

            try
            {
                Controllers.KeysController controller = await WebServer.GetServiceReference(this).Controllers.GetKeysController((await WebServer.GetClientSessionContext(this)).AccountId);

                // The 404 mapping covers only failures while finding the key or opening its
                // stream. Copying happens after this method returns, so errors there never reach
                // this catch.
                return await Request.MakeStreamResponseFrom(await controller.GetData(keyNumber), "application/octet-stream");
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
