/*
 * Authorization filter that lets a request through only when its X-Access-Token header holds a
 * token the service accepts.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using ContentService.Exceptions;
using ContentService.WebApplication.Properties;

namespace ContentService.WebApplication.WebApi.Tags
{
    internal sealed class AuthorizedUser : AuthorizeAttribute
    {
        public override void OnAuthorization(HttpActionContext hac)
        {
            // AllowAnonymous on the action or the controller defers to the base
            // AuthorizeAttribute, which skips its own check in that case, so no token is needed.
            if (hac.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any() ||
                hac.ControllerContext.ControllerDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any())
            {
                base.OnAuthorization(hac);
                return;
            }

            var request = hac.Request;
            // Failure is raised as HttpResponseException with 401 rather than by setting
            // hac.Response. The packed reason tells the client the header is missing.
            if (!request.Headers.Contains("X-Access-Token"))
            {
                throw new HttpResponseException(
                    new HttpResponseMessage(HttpStatusCode.Unauthorized)
                    {
                        ReasonPhrase = (new AuthentificationContentServiceException(Strings.ErrorHeaderDoesNotContainAuthorizationInformation)).CreatePackedServerMessage()
                    });
            }

            // Only the first value is checked when the header repeats.
            string sessionToken = request.Headers.GetValues("X-Access-Token").First();
            // The filter has no controller instance, so the service is reached through the
            // controller configuration. On success the method simply returns, and the base
            // principal check never runs.
            if (!WebServer.GetServiceReference(hac.ControllerContext.Configuration).IsTokenValid(sessionToken))
            {
                throw new HttpResponseException(
                    new HttpResponseMessage(HttpStatusCode.Unauthorized)
                    {
                        ReasonPhrase = (new AuthentificationContentServiceException(
                                Strings.ErrorTokenIsNotValid))
                            .CreatePackedServerMessage()
                    });
            }
        }
    }
}
