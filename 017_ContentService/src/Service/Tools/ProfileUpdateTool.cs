/*
 * Refreshes one profile's leases from the client API and, when a key repository was given, the
 * account's software keys. After that it marks the profile valid. An authorization failure from
 * the API invalidates the profile and is rethrown, and the base RunAsync then counts and logs it.
 */
using ContentService.Interfaces;

using ContentService.Portable.Entities;

using Portable.Logger;

using PelmeMex.Interfaces;

using Client.REST.Exceptions;

namespace ContentService.Service.Tools
{
    using System.Linq;
    using System.Threading.Tasks;

    internal class ProfileUpdateTool : ContentServiceTool
    {
        private readonly ILeasesRepository _leases;

        private readonly IProfileValidator _validator;

        private readonly IObbetroClientApi _api;

        private ProfileItem _profile;

        private readonly ISoftwareKeyRepository _keys;

        public ProfileUpdateTool(
            IObbetroClientApi api,
            ILeasesRepository leases,
            IProfileValidator validator,
            ProfileItem profile,
            ISoftwareKeyRepository keys = null)
        {
            _api = api;
            _leases = leases;
            _validator = validator;
            _profile = profile;
            _keys = keys;
        }

        protected override async Task RunIt()
        {
            try
            {
                await Update();
                // Validate is reached only when Update finished without throwing.
                await _validator.Validate(_profile.Id);
            }
            catch (AuthorizationClientRestException)
            {
                // Wait blocks until the invalidation completes, so the profile is invalidated
                // before the exception leaves RunIt.
                _validator.Invalidate(_profile.Id).Wait();
                throw;
            }
        }

        private async Task Update()
        {
            var leases = await _api.GetLeases();
            var items = leases.Select(l => LeaseItem.From(_profile.AccountId, l));
            // Select is lazy, so each lease is converted to a LeaseItem only when ResetFrom
            // enumerates the sequence.
            await _leases.ResetFrom(_profile.AccountId, items);

            // The account's software keys, which the client binds leases with.
            if (_keys != null)
            {
                // Keys are stored one at a time. Nothing here removes keys that the API no longer
                // returns.
                foreach (var key in await _api.GetKeys())
                {
                    await _keys.Store(SoftwareKeyItem.From(_profile.AccountId, key));
                }
            }
        }
    }
}
