/*
 * Fetches the version list for one application with an unauthenticated GET to the route the shared
 * router builds from the given id.
 */
using System.Threading.Tasks;
using PelmeMex.Interfaces;
using DalraRex;
using System.Collections.Generic;
using Client.REST;
using Newtonsoft.Json;

namespace PelmeMex
{
    class ObbetroApplicationsApi : IObbetroApplicationsApi
    {
        public async Task<IEnumerable<ApplicationVersion>> GetApplications(string appId)
        {
            return await RestFor<IEnumerable<ApplicationVersion>>.To(ObbetroApi.Router.ApplicationVersions(appId)).Get();
        }
    }
}
