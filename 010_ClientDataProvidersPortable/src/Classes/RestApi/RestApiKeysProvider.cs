/*
 * Reads software keys from the REST service: the list of all keys, a single key by its number, and
 * a key's raw data as bytes. Each method builds its URL from a path template and returns the
 * service's response unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalraRex;
using Client.DataProviders.Portable.Interfaces;
using Client.REST.Interfaces;

namespace Client.DataProviders.Portable.Classes.RestApi
{
	public class RestApiKeysProvider : IKeysProvider
	{
		private readonly IRestService _restApi;

		public RestApiKeysProvider(IRestService restApi)
		{
			_restApi = restApi;
		}

		public async Task<IEnumerable<SoftwareKey>> Get()
		{
			var response = await _restApi.Get<IEnumerable<SoftwareKey>>(
				_restApi.Url("api/softwarekeys", 
					new
					{
						
					}));

			return response;
		}

		public async Task<SoftwareKey> Get(string keyNumber)
		{
			var response = await _restApi.Get<SoftwareKey>(
				_restApi.Url("api/softwareKeys/{keyNumber}", new
					{
						keyNumber
					}));

			return response;
		}

		public async Task<byte[]> GetData(string keyNumber)
		{
			var response = await _restApi.GetBytes(
				_restApi.Url("api/softwareKeys/{keyNumber}/data", new
					{
						keyNumber
					}));

			return response;
		}
	}
}
