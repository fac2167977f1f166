/*
 * Copies the download progress of each bundle's resource into the bundles repository. For every
 * bundle that has a ResourceId and a worker in resource storage, it reads the worker's progress
 * and maps its state to Available only when it is Complete, otherwise to Unavailable.
 */
using DalraRex;
using System.Threading.Tasks;
using System;
using ContentService.AppMetrics;
using ContentService.Interfaces;
using ContentService.Service.Workers;
using Newtonsoft.Json;
using System.Management;
using System.Security.Cryptography;
using Nito.AsyncEx;

namespace ContentService.Service.Tools
{
	class UpdateStateTool : ContentServiceTool
	{
		public UpdateStateTool(IBundlesRepository bundles, IResourceStorage storage)
		{
			_bundles = bundles;
			_storage = storage;
		}

		protected override async Task RunIt()
		{
			foreach (var bundle in await _bundles.GetAll())
			{
				if (bundle.ResourceId == null) continue;

				var worker = await _storage.GetResourceWorker(bundle.ResourceId);
				if (worker != null) {
					var progress = await worker.GetProgress ();
					var status = await BundleStateFromWorkerState (worker);
					// Writes only when there is no status yet or when the percent or the
					// availability differs, so runs over an unchanged download cause no update.
					if (bundle.DownloadStatus == null || bundle.DownloadStatus.Progress != progress.Percent || bundle.DownloadStatus.Available != status) {
						await _bundles.UpdateState (bundle.Id, progress, status);
					}
				}
			}
		}

		private async Task<BundleAvailableStatus> BundleStateFromWorkerState (IDownloadWorker worker)
		{
			var state = await worker.GetState ();
			return state == global::Portable.Core.Models.DownloadState.Complete ? BundleAvailableStatus.Available : BundleAvailableStatus.Unavailable;
		}

		private IBundlesRepository _bundles;
		private IResourceStorage _storage;
	}
}
