/*
 * Activates a package code by wrapping it in a PostActivateCodeRequest and posting it to the REST
 * service's activate_code trigger; the response is ignored, and any failure surfaces as an
 * exception from ActivateCode.
 */
using System.Threading.Tasks;
using Client.DataProviders.Portable.Interfaces;
using Client.REST.Interfaces;
using Portable.Core.Models;

namespace Client.DataProviders.Portable.Classes.RestApi
{
	public class RestApiPackageCodesProvider : IPackageCodesProvider
	{
		private readonly IRestService _restApi;

		public RestApiPackageCodesProvider(IRestService restApi)
		{
			_restApi = restApi;
		}

		public async Task ActivateCode(string code)
		{
			var request = new PostActivateCodeRequest
				{
					Code = code
				};

			await _restApi.Post<object>(_restApi.Url("api/triggers/activate_code", new
				{

				}), request);
		}
	}
}
