/*
 * Returns data about the caller's own profile, using the session's account id as the profile id:
 * the full profile for me and a signed user-info string for signed. Both actions await the session
 * first and then fetch the profiles controller. Both turn a not-found error into a 404 carrying
 * the packed message.
 */
using ContentService.AppMetrics;

namespace ContentService.WebApplication.WebApi
{
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;
    using Exceptions;
    using Tags;
    using global::Portable.Core.Models;

    public class ProfilesMeController : ApiController
    {
        [AuthorizedUser]
        [ActionName("me")]
        public async Task<Profile> Get()
        {
            MetricsAggregator.Increment("Controller: Profiles GetMe");
            try
            {
                var session = await WebServer.GetClientSessionContext(this);
                var service = WebServer.GetServiceReference(this);
                var controller = await service.Controllers.GetProfilesController();
                // The account id doubles as the profile id, so the profile looked up is the one
                // belonging to the session's account.
                return await controller.Get(session.AccountId);
            }
            catch (NotFoundContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
        }

        // GET: signed
        [ActionName("signed")]
        public async Task<string> GetSignedUserInfo()
        {
            MetricsAggregator.Increment("Controller: Profiles PostSignedUserInfo");
            try
            {
                var session = await WebServer.GetClientSessionContext(this);
                var service = WebServer.GetServiceReference(this);
                var controller = await service.Controllers.GetProfilesController();
                // The string is returned as the action result, so Web API serializes it with the
                // negotiated formatter rather than sending it as raw text.
                return await controller.GetSignedUserInfoAsync(session.AccountId);
            }
            catch (NotFoundContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
        }
    }
}
