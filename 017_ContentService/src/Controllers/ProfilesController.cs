/*
 * Creates and deactivates profiles and fetches signed user info. Post checks the request fields,
 * fills in default authorization, validates the token, and reads the user to build a display name.
 * It then asks the repository to create the profile and returns it as a model. Delete checks that
 * the id exists before deactivating it, and GetSignedUserInfoAsync passes the account id straight
 * to the user provider.
 */
using System;
using System.Threading.Tasks;
using DalraRex;
using PelmeMex.Interfaces;
using ContentService.Exceptions;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Service.Logger;
using Portable.Core.Enums;
using Portable.Core.Models;
using Profile = Portable.Core.Models.Profile;

namespace ContentService.Controllers
{
    public class ProfilesController : ControllerBase<IProfilesRepository, Profile, ProfileItem>
    {
        private readonly IObbetroTokenValidator _validator;
        private readonly IObbetroUserProvider _userInformer;

        protected override Profile Cast(ProfileItem entity)
        {
            return entity.ToModel();
        }

        internal ProfilesController(IProfilesRepository repository, IObbetroTokenValidator validator, IObbetroUserProvider userInformer)
            : base(repository)
        {
            _validator = validator;
            _userInformer = userInformer;
        }

        public async Task<Profile> Post(PostProfileRequest request)
        {
            if (request == null)
            {
                throw new BadRequestContentServiceException("request an empty");
            }

            if (string.IsNullOrEmpty(request.AccountId))
            {
                throw new BadRequestContentServiceException("request.AccountId an empty");
            }

            if (request.ObbetroToken == null || string.IsNullOrEmpty(request.ObbetroToken.Value))
            {
                throw new BadRequestContentServiceException("request.ObbetroToken an empty");
            }

            // ClientId and ClientSecret are only checked for null, so empty strings pass.
            if (request.ClientId == null)
            {
                throw new BadRequestContentServiceException("request.ClientId an empty");
            }

            if (request.ClientSecret == null)
            {
                throw new BadRequestContentServiceException("request.ClientSecret an empty");
            }

            // A missing authorization block becomes portal authorization with an empty password,
            // written back into the request object.
            if (request.AuthorizationInfo == null)
            {
                request.AuthorizationInfo = new AuthStub {Type = AuthorizationType.Portal, Password = string.Empty};
            }

            // A failed validation maps to an unknown-state error and an invalid token to an
            // authentication error; any other result lets creation continue.
            var status = await _validator.IsObbetroTokenValid(request.ObbetroToken);

            if (status == TokenValidationResult.OperationIsFailed)
            {
                throw new UnknownStateContentServiceException("Unknown token", "SVC01");
            }

            if (status == TokenValidationResult.InvalidToken)
            {
                throw new AuthentificationContentServiceException("Invalid token");
            }


            var user = await _userInformer.GetUser(request.ObbetroToken);

            // The name stays empty when the user or its info is null; with FirstName A and
            // LastName B it becomes "A B", and a null part becomes an empty string in the
            // interpolation.
            var userName = "";

            if (user?.Info != null)
            {
                userName = $"{user.Info.FirstName} {user.Info.LastName}";
                ServiceLog.Debug("UserName updated to: {0}", userName);
            }

            var profile = await _repository.Create(request.AccountId, request.ObbetroToken, request.ClientSecret,
                request.ClientId, request.AuthorizationInfo, userName);

            return profile.ToModel();
        }


        public async Task Delete(string id)
        {
            // Checking first turns an unknown id into NotFound instead of passing it to
            // Deactivate.
            if (!await _repository.IsExists(id))
            {
                throw new NotFoundContentServiceException("Profile for a id (\"{0}\") could not be found", id);
            }

            await _repository.Deactivate(id);
        }

        public async Task<string> GetSignedUserInfoAsync(string accountId)
        {
            var signedUserInfoSource = await this._userInformer.GetSignedUserInfo(accountId);

            return signedUserInfoSource;
        }
    }
}
