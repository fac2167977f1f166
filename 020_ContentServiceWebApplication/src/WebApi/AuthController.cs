/*
 * Handles token requests by counting the call, getting the service's authorization controller and
 * passing the request body on to it. Three service exception types become HTTP errors: not found
 * gives 404, bad request gives 400 and authentication gives 401. Each error carries the
 * exception's packed message as its reason phrase, and any other exception passes through
 * unchanged.
 */
using System.Threading.Tasks;
using System.Web.Http;
using ContentService.Exceptions;
using Portable.Core.Models;

namespace ContentService.WebApplication.WebApi
{
    using System;
    using System.Net.Http;

    using AppMetrics;
    public class AuthController : ApiController
    {
        // POST: auth/token
        public async Task<AuthorizationResult> Post([FromBody] PostAuthorizationRequest request)
        {
            MetricsAggregator.Increment("Controller: Auth Post");

            try
            {
                // The service is looked up from the configuration on every call. When it is
                // missing, the 503 thrown by the lookup is not one of the caught types, so it
                // leaves the method as is.
                var controller = await WebServer.GetServiceReference(this).Controllers.GetAuthController();
                return await controller.Post(request);
            }
            catch (NotFoundContentServiceException ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.NotFound)
                {
                    ReasonPhrase = ex.CreatePackedServerMessage(),
                });
            }
            catch (BadRequestContentServiceException ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = ex.CreatePackedServerMessage()
                });
            }
            catch (AuthentificationContentServiceException ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.Unauthorized)
                {
                    ReasonPhrase = ex.CreatePackedServerMessage()
                });
            }
        }
    }
}
