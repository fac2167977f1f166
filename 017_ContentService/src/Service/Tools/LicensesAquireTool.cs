/*
 * Makes sure each key of a granted lease that is bound to this machine has a stored license. For
 * each granted lease it walks the keys whose DeviceId equals the Base64 form of the device info
 * bytes. For any lease and key-number pair the license repository lacks, it asks the client API to
 * generate a license and stores the result. Errors are caught per key, so one failing key does not
 * stop the others.
 */
using Pelteno.ContainerManager.V2;
using DalraRex;
using PelmeMex.Interfaces;
using System.Threading.Tasks;
using System;
using ContentService.AppMetrics;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Service.Logger;

namespace ContentService.Service.Tools
{
	class LicensesAquireTool : ContentServiceTool
	{
		private ILeasesRepository _leases;
		private IObbetroClientApi _api;
		private ILicensesRepository _licenses;

		public LicensesAquireTool(IObbetroClientApi api, ILeasesRepository leases, ILicensesRepository licenses)
		{
			_leases = leases;
			_licenses = licenses;
			_api = api;
		}

		protected override async Task RunIt()
		{
			// Computed once per run; a key counts as this device's only when its DeviceId is an
			// exact string match for this value.
			var deviceId = Convert.ToBase64String (SkV2Api.GetDeviceInfoBytes ());
			var granted = await _leases.FindGranted();
			foreach (var lease in granted)
			{
				if (!lease.HasKeys)
				{
					ServiceLog.Trace("{0} skip {1}. Have no keys.", GetType(), lease.Id);
					continue;
				}

				foreach (var key in lease.Keys)
				{
					if (key.DeviceId != deviceId) continue;
					try {
						var exist = await _licenses.IsExistFor(lease.Id, key.Number);
						if (exist) {
							continue;
						}

						var license = await _api.GenerateLicense (lease.Id, key.Number);
						ServiceLog.Debug("License generated {0}/{1} {2}", lease.Id, key.Number, license.Id);

						await _licenses.Store(new LeaseLicenseItem {KeyNumber = key.Number, LeaseId = lease.Id, Ref = license});

					}
					catch(Exception e) {
						ServiceLog.Debug("License request failure {0}/{1} with {2}", lease.Id, key.Number, e.Message);
						MetricsAggregator.Increment(e);
					}
				}
			}
		}
	}
}
