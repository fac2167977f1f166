/*
 * Forwards a vendor usage log entry unchanged to the public API's SendVenderUsageLog call and
 * awaits it.
 */
using System;
using System.Threading.Tasks;
using PelmeMex.Interfaces;
using DalraRex;

using ContentService.Portable.Entities;
using ContentService.Interfaces;

namespace ContentService.Controllers
{
	public class StatVendorUsageController : IController
	{
		readonly IObbetroPublicApi _api;

		public StatVendorUsageController(IObbetroPublicApi api)
		{
			_api = api;
		}

		public async Task PostVendor(VendorUsageLog vendor)
		{
			await _api.SendVenderUsageLog(vendor);
		}
	}
}
