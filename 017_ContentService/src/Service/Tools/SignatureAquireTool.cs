/*
 * Produces a signature for the latest bundle of each granted lease's catalog, using this machine's
 * key for that lease. It skips a lease when that bundle is missing, when a signature for the
 * bundle and key number already exists, or when the license for the lease and key is absent or has
 * an empty body. Otherwise it sends the license body to the public API and stores the returned
 * reference. So a key gets no signature until a license has been stored for it, as
 * LicensesAquireTool does.
 */
using Pelteno.ContainerManager.V2;
using DalraRex;
using PelmeMex.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Service.Logger;
using ContentService.AppMetrics;
namespace ContentService.Service.Tools
{
	class SignatureAquireTool : ContentServiceTool
	{
		private ILeasesRepository _leases;
		private IObbetroPublicApi _api;
		private ISignaturesRepository _signatures;
		private IBundlesRepository _bundles;
		private IResourceStorage _storage;
		private ILicensesRepository _licenses;

		public SignatureAquireTool(IObbetroPublicApi api, ILeasesRepository leases, IBundlesRepository bundles, ILicensesRepository licenses, ISignaturesRepository signatures, IResourceStorage storage)
		{
			_leases = leases;
			_bundles = bundles;
			_licenses = licenses;
			_signatures = signatures;
			_api = api;
			_storage = storage;
		}

		protected override async Task RunIt()
		{
			var deviceId = Convert.ToBase64String (SkV2Api.GetDeviceInfoBytes ());
			var granted = await _leases.FindGranted();
			foreach (var lease in granted)
			{
				if (!lease.HasKeys)
				{
					ServiceLog.Trace("{0} ignore unbinded lease {1}", GetType(), lease.Id);
					continue;
				}

				// Unlike the license tool, only one key per lease is used: the first one bound to
				// this device.
				var key = lease.Keys.FirstOrDefault(k => k.DeviceId == deviceId);
				if (key == null)
				{
					ServiceLog.Trace("{0} skip {1}. Have no acceptable key.", GetType(), lease.Id);
					continue;
				}
				
				try
				{
					var bundle = await _bundles.GetLatestOf (lease.Catalog.Id);
					if (bundle == null) {
						ServiceLog.Trace("{0} skip {1}. Have no bundle.", GetType(), lease.Id);
						continue;
					}

					// Signatures are keyed by bundle id and key number, so a newer bundle of the
					// same catalog gets its own signature.
					var sg = await _signatures.Find(SignatureItem.MakeId(bundle.Id, key.Number));
					if (sg != null) {
						continue;
					}

					var license = await _licenses.Find(LeaseLicenseItem.MakeId(lease.Id, key.Number));
					if (license == null) {
						ServiceLog.Trace("{0} skip {1}. Have no license.", GetType(), lease.Id);
						continue;
					}

					var body = await _storage.GetResourceData(license.Ref);
					if (body == null || body.Length == 0) {
						ServiceLog.Trace("{0} skip {1}. Have no license body.", GetType(), lease.Id);
						continue;
					}
						
					var signature = await _api.GenerateSignature (lease.Catalog.Id, bundle.Id, key.Number, body);
					ServiceLog.Debug("Signature generated {0}/{1} {2}", bundle.Id, key.Number, signature.Id);
					await _signatures.Store(new SignatureItem {BundleId = bundle.Id, KeyNumber = key.Number, BodyRef = signature});

				}
				catch (Exception e)
				{
					ServiceLog.Debug("Signature request failure {0}/{1} with {2}", lease.Id, key.Number, e.Message);
					MetricsAggregator.Increment(e);
				}
			}
		}
	}
}
