/*
 * Fetches download state from the REST API as a list of worker state records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Client.DataProviders.Portable.Interfaces;
using Client.REST.Interfaces;
using Portable.Core.Models;

namespace Client.DataProviders.Portable.Classes.RestApi
{
    public class RestApiStateProvider : IStateProvider
    {
        private readonly IRestService _restApi;

        public RestApiStateProvider(IRestService restApi)
        {
            _restApi = restApi;
        }

        public async Task<List<WorkerStateInfo>> GetDownloadsInfo()
        {
            // An empty anonymous object is passed because this path has no placeholders to fill.
            return await _restApi.Get<List<WorkerStateInfo>>(_restApi.Url("api/state/downloads", new { }));
        }
    }
}
