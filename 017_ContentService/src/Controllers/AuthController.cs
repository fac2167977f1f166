using System.Threading.Tasks;
using ContentService.Exceptions;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using Portable.Core.Models;

namespace ContentService.Controllers
{
    /// <summary>
    /// Signs a stored profile in by its cloud token or its password and hands out a session token.
    /// </summary>
    public class AuthController : IController
    {
        private readonly IProfilesRepository _profiles;
        private readonly ISessionRepository _sessions;
        private readonly IAccessTokenGenerator _generator;

        internal AuthController(IProfilesRepository profiles, ISessionRepository sessions, IAccessTokenGenerator generator)
        {
            _profiles = profiles;
            _sessions = sessions;
            _generator = generator;
        }

        public async Task<AuthorizationResult> Post(PostAuthorizationRequest request)
        {
            if (request == null)
            {
                throw new BadRequestContentServiceException("request an empty");
            }

            if (string.IsNullOrEmpty(request.AccountId))
            {
                throw new BadRequestContentServiceException("request.AccountId an empty");
            }

            var profile = await _profiles.Find(request.AccountId);
            if (profile == null)
            {
                throw new NotFoundContentServiceException("Profile for a id (\"{0}\") could not be found", request.AccountId);
            }

            if (request.ObbetroToken != null && !string.IsNullOrEmpty(request.ObbetroToken.Value))
            {
                if (profile.ObbetroToken == null || !string.Equals(profile.ObbetroToken.Value, request.ObbetroToken.Value))
                {
                    throw new AuthentificationContentServiceException("Invalid token");
                }
            }
            else if (request.Password != null)
            {
                if (!profile.HasPassword || profile.AuthStub == null || !string.Equals(profile.AuthStub.Password, request.Password))
                {
                    throw new AuthentificationContentServiceException("Invalid password");
                }
            }
            else
            {
                throw new BadRequestContentServiceException("request.ObbetroToken and request.Password an empty");
            }

            var token = _generator.GetTokenWithSeed(profile.AccountId);
            await _sessions.Store(new SessionContext(token, profile.AccountId));

            return new AuthorizationResult
            {
                AccountId = profile.AccountId,
                Scope = request.Scope,
                Token = token
            };
        }
    }
}
