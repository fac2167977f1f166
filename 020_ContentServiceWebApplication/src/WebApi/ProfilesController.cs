/*
 * Serves profile listing, lookup, creation and deletion. The read and create actions carry
 * AllowAnonymous, so they run without a client session and never read one. Delete carries
 * AuthorizedUser and takes the profile id from the route. Every action obtains the profiles
 * controller from the service reference and delegates to it, translating selected service
 * exceptions to HTTP statuses with the packed server message as the reason phrase.
 */
using ContentService.AppMetrics;

namespace ContentService.WebApplication.WebApi
{
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;
    using Exceptions;
    using Tags;
    using global::Portable.Core.Models;

    public class ProfilesController : ApiController
    {
        [AllowAnonymous]
        public async Task<IEnumerable<Profile>> Get()
        {
            // The list action has no try block, so any service exception, including not-found,
            // leaves it untranslated.
            MetricsAggregator.Increment("Controller: Profiles Get");
            var service = WebServer.GetServiceReference(this);
            var controller = await service.Controllers.GetProfilesController();
            return await controller.Get();
        }

        [AllowAnonymous]
        public async Task<Profile> Get(string profileId)
        {
            // Shares its counter name with the list action, so both reads are counted together.
            MetricsAggregator.Increment("Controller: Profiles Get");
            try
            {
                var service = WebServer.GetServiceReference(this);
                var controller = await service.Controllers.GetProfilesController();
                return await controller.Get(profileId);
            }
            catch (NotFoundContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
        }

        [AllowAnonymous]
        public async Task<Profile> Post([FromBody] PostProfileRequest pc)
        {
            MetricsAggregator.Increment("Controller: Profiles Post");
            try
            {
                var service = WebServer.GetServiceReference(this);
                var controller = await service.Controllers.GetProfilesController();
                // Creation maps authentication failure to 401, unknown state to 502 Bad Gateway
                // and bad request to 400. Not-found is not handled here and propagates as is.
                return await controller.Post(pc);
            }
            catch (AuthentificationContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Unauthorized)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
            catch (UnknownStateContentServiceException exception)
            {
                // The same unknown-state exception that lease binding reports as 403 becomes 502
                // here.
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.BadGateway)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
            catch (BadRequestContentServiceException exception)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage(),
                });
            }
        }

        // DELETE api/profiles/5
        [AuthorizedUser]
        public async Task<HttpResponseMessage> Delete(string profileId)
        {
            try
            {
                var service = WebServer.GetServiceReference(this);
                var controller = await service.Controllers.GetProfilesController();
                await controller.Delete(profileId);
                // The profile id comes from the route rather than the session, and success returns
                // an empty 204 created through Request.CreateResponse.
                return Request.CreateResponse(HttpStatusCode.NoContent);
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
