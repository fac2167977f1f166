/*
 * Account-level trigger actions, all POST-only and all behind AuthorizedUser: refresh the account
 * profile, stop every download worker, and activate a code. Each one resolves the account from the
 * client session context and calls the matching service controller. update_profile and
 * stop_download map only NotFoundContentServiceException to 404. activate_code checks its body
 * first, then maps service exceptions: bad request to 400, forbidden and unknown state to 403, and
 * not found to 404.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using ContentService.AppMetrics;
using ContentService.Exceptions;
using ContentService.WebApplication.Properties;
using ContentService.WebApplication.WebApi.Tags;
using Portable.Core.Models;

namespace ContentService.WebApplication.WebApi
{
    [AuthorizedUser]
    public class TriggersController : ApiController
    {
       
        /// <summary>
        /// Routing uses the ActionName, so this method and the activate_code overload can share the
        /// C# name PostUpdateProfile.
        /// </summary>
        [ActionName("update_profile")]
        [AcceptVerbs("POST")]
        public async Task PostUpdateProfile()
        {
            MetricsAggregator.Increment("Controller: Triggers UpdateProfile");

            try
            {
                // The session lookup sits inside the try, so a not-found from it also becomes 404.
                Controllers.TriggersController controller =
                    await
                        WebServer.GetServiceReference(this).Controllers.GetTriggersController((await WebServer.GetClientSessionContext(this)).AccountId);
                await controller.UpdateAccountProfile();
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
        /// Stops all download workers for the calling account only, since the maintenance
        /// controller is resolved per AccountId.
        /// </summary>
        [ActionName("stop_download")]
        [AcceptVerbs("POST")]
        public async Task PostStopDownloads()
        {
            MetricsAggregator.Increment("Controller: Triggers Stop All Downloads");

            try
            {
                Portable.Entities.SessionContext context = await WebServer.GetClientSessionContext(this);

                Controllers.MaintanceController controller = await WebServer.GetServiceReference(this).Controllers.GetMaintanceController(context.AccountId);
                await controller.StopAllWorkers();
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

        [ActionName("activate_code")]
        [AcceptVerbs("POST")]
        public async Task PostUpdateProfile([FromBody] PostActivateCodeRequest request)
        {
            MetricsAggregator.Increment("Controller: Triggers ActivateCode");

            try
            {
                // This HttpResponseException is not one of the service exception types caught
                // below, so it leaves unchanged, with its own reason phrase.
                if (request == null)
                {
                    throw new HttpResponseException(
                                new HttpResponseMessage(HttpStatusCode.BadRequest)
                                {
                                    ReasonPhrase = (new BadRequestContentServiceException(Strings.ErrorRequestIsEmpty)).CreatePackedServerMessage()
                                });
                }

                // Both null and empty codes are refused before any service call.
                if (string.IsNullOrEmpty(request.Code))
                {
                    throw new HttpResponseException(
                                new HttpResponseMessage(HttpStatusCode.BadRequest)
                                {
                                    ReasonPhrase = (new BadRequestContentServiceException(Strings.ErrorRequestCodeIsEmpty)).CreatePackedServerMessage()
                                });
                }

                // The session and controller lookups are inside the try, so their failures are
                // mapped by the same catches as ActivateCode.
                Controllers.TriggersController controller =
                    await
                        WebServer.GetServiceReference(this).Controllers.GetTriggersController((await WebServer.GetClientSessionContext(this)).AccountId);
                await controller.ActivateCode(request.Code);
            }
            catch (BadRequestContentServiceException exception)
            {
                // A bad-request exception from the service keeps its own packed message but is
                // sent as 400.
                throw new HttpResponseException(
                                new HttpResponseMessage(HttpStatusCode.BadRequest)
                                {
                                    ReasonPhrase = exception.CreatePackedServerMessage()
                                });
            }
            catch (ForbiddenContentServiceException exception)
            {
                // A forbidden exception from the service is sent as 403 with its packed message.
                throw new HttpResponseException(
                                new HttpResponseMessage(HttpStatusCode.Forbidden)
                                {
                                    ReasonPhrase = exception.CreatePackedServerMessage()
                                });
            }
            catch (NotFoundContentServiceException exception)
            {
                // A not-found exception from the lookups or from activation is sent as 404.
                throw new HttpResponseException(
                                new HttpResponseMessage(HttpStatusCode.NotFound)
                                {
                                    ReasonPhrase = exception.CreatePackedServerMessage()
                                });
            }
            catch (UnknownStateContentServiceException exception)
            {
                // An unknown-state exception is also sent as 403, so a client can tell it from a
                // forbidden one only by the packed reason.
                throw new HttpResponseException(
                                new HttpResponseMessage(HttpStatusCode.Forbidden)
                                {
                                    ReasonPhrase = exception.CreatePackedServerMessage()
                                });
            }
        }
    }
}
