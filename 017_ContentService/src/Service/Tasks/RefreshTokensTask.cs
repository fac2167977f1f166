/*
 * Keeps each stored profile's access token fresh. ExecuteTask walks a snapshot of all profiles and
 * calls RefreshProfileToken for each one, and invalidates the profile when that call returns
 * false. RefreshProfileToken leaves a valid profile alone if it was refreshed less than eight
 * hours ago. Otherwise it asks the auth API for a new token, stamps the refresh time in UTC and
 * stores the profile.
 */
using ContentService.Service.Logger;

namespace ContentService.Service.Tasks
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using ContentService.AppMetrics;
    using ContentService.Interfaces;
    using ContentService.Portable.Entities;

    using global::Portable.Core.Models;

    internal class RefreshTokensTask : ContentServiceTaskBase
    {
        protected override async Task ExecuteTask(PelmeMex service)
        {
            var profiles = await service.Data.All.Profiles.GetAll();
            // ToList takes a fixed snapshot, so storing or invalidating profiles during the loop
            // does not change what is iterated.
            var list = profiles.ToList();
            foreach (ProfileItem item in list)
            {
                try
                {
                    var updated = await RefreshProfileToken(service, item);
                    if (!updated)
                    {
                        await service.Data.All.Profiles.Invalidate(item.Id);
                    }
                }
                catch (Exception e)
                {
                    // RefreshProfileToken catches its own exceptions, so an exception from
                    // Invalidate is the likely one to reach this catch. It is logged and the next
                    // profile is processed.
                    ServiceLog.Debug(@"Invalidate Profile failure {0}", e.Message);
                }
            }
        }

        internal async Task<bool> RefreshProfileToken(PelmeMex service, ProfileItem profile)
        {
            try
            {
                // check and update token if needed
                bool tokenIsValid = profile.IsValid && (profile.TokenRefreshMoment != null) &&
                                    (DateTime.UtcNow < profile.TokenRefreshMoment.AddHours(8));
                // Example: a valid profile refreshed at 10:00 UTC is kept as is until 18:00 UTC,
                // and from then on it is refreshed. A profile with IsValid false is always
                // refreshed, however recent its refresh time.
                if (tokenIsValid)
                {
                    ServiceLog.Debug(@"access token is valid (account {0}).", profile.UserName);
                    return true;
                }


                var authApi = await service.ApiProvider.GetAuthApi();
                profile.ObbetroToken = await authApi.RefreshToken(
                                             token: profile.ObbetroToken,
                                             clientId: profile.ClientId,
                                             clientSecret: profile.ClientSecret);

                // Update refresh date
                profile.TokenRefreshMoment = DateTime.UtcNow;

                // The new moment is set before Store so that the next run sees it. If Store
                // throws, the method returns false and the caller invalidates the profile, even
                // though the in-memory token was already replaced.
                await service.Data.All.Profiles.Store(profile);
                ServiceLog.Debug(@"access token was updated (account {0}).", profile.UserName);
                return true;
            }
            catch (Exception e)
            {
                ServiceLog.Debug(@"RefreshToken failure {0}", e.Message);
                // The exception is counted in metrics by its type and not rethrown.
                MetricsAggregator.Increment(e);
            }

            // This line is reached only after an exception, and the caller then invalidates the
            // profile.
            return false;
        }
    }
}
