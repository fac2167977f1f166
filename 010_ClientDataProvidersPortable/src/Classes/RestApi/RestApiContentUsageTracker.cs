/*
 * Reports content usage to the REST service: StartAsync posts the content's URI and title, and
 * StopAsync posts a null body. Both await the call but ignore its result, so any exception from
 * the service reaches the caller.
 */
using System.Threading.Tasks;
using Client.AppServices.Portable.Interfaces;
using Client.REST.Interfaces;
using Portable.Core.Models;

namespace Client.DataProviders.Portable.Classes.RestApi
{
	public class RestApiContentUsageTracker : IContentUsageTracker
	{
		private readonly IRestService _restApi;

		public RestApiContentUsageTracker(IRestService restApi)
		{
			_restApi = restApi;
		}

		public async Task StartAsync(string uri, string title)
		{
			var request = new PostStatUsageStartRequest
				{
					Uri = uri,
					Title = title
				};

			await _restApi.Post<object>(_restApi.Url("api/stat/usage_start", new
				{ 

				}), request);
		}

		public async Task StopAsync()
		{
			await _restApi.Post<object>(_restApi.Url("api/stat/usage_stop", new
				{

				}), null);
		}
	}
}
