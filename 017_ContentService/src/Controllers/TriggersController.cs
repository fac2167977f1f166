/*
 * Runs profile triggers for one profile: refreshing the account profile through ProfileUpdateTool,
 * and activating a code before doing that same refresh. During activation, REST client errors are
 * rethrown as the service's own exception types.
 */
using System;
using System.Threading.Tasks;
using PelmeMex.Interfaces;
using DalraRex;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Service.Tools;
using Client.REST.Exceptions;
using ContentService.Exceptions;

namespace ContentService.Controllers
{
    public class TriggersController : IController
    {
        IObbetroClientApi _api;
        ILeasesRepository _leases;
        ProfileItem _profile;
        IProfileValidator _validator;

        internal TriggersController(IObbetroClientApi api, ILeasesRepository leases, ProfileItem profile, IProfileValidator validator)
        {
            _api = api;
            _leases = leases;
            _validator = validator;
            _profile = profile;
        }

        public async Task UpdateAccountProfile()
        {
            var profUpd = new ProfileUpdateTool(_api, _leases, _validator, _profile);
            await profUpd.RunAsync();
        }

        public async Task ActivateCode(string code)
        {
			try
			{
				await _api.ActivateCode(code);
 
				// The refresh runs only after ActivateCode returns without throwing.
				var profUpd = new ProfileUpdateTool(_api, _leases, _validator, _profile);
				await profUpd.RunAsync();
			}
			catch (ForbiddenClientRestException e)
			{
				throw new ForbiddenContentServiceException(e.Message, e.ServerCode, e.InnerException);
			}
			catch (InvalidRequestClientRestException e)
			{
				throw new BadRequestContentServiceException(e.Message, e.ServerCode, e.InnerException);
			}
			catch (NotFoundClientRestException e)
			{
				throw new NotFoundContentServiceException(e.Message, e.ServerCode, e.InnerException);
			}
			catch (Exception e)
			{
				// Only exceptions from the try block reach here, while those thrown by the catch
				// clauses above propagate. The message is kept, but the original exception is not
				// passed on and the code is fixed to SVC01.
				throw new UnknownStateContentServiceException(e.Message, "SVC01");
			}
		}
    }
}
