/*
 * Gathers resource references from local repositories and records storage-file metadata for any
 * not yet in the file repository. Each subclass's CollectItems pairs a ResourceRef with a
 * DownloadEntityInfo holding title, kind and account. The shared RunIt in the abstract base
 * deduplicates the items by Ref.Id, skips ids already stored, and fetches the storage file from
 * the API, filling in a missing torrent or download link before storing it. Subclasses differ only
 * in where the references come from: signatures, licenses, software keys, catalog covers or latest
 * content bundles.
 */
using DalraRex;
using PelmeMex.Interfaces;
using Portable.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ContentService.AppMetrics;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Service.Logger;

namespace ContentService.Service.Tools
{
	class SignaturesCollectTool : ResourceCollectTool
	{
		private ISignaturesRepository _signatures;

		private IBundlesRepository _bundles;

		private ILeasesRepository _leases;

		public SignaturesCollectTool(IObbetroClientApi api, IStorageFileRepository files, ISignaturesRepository signatures, IBundlesRepository bundles, ILeasesRepository leases) : base(api, files)
		{
			_signatures = signatures;
			_bundles = bundles;
			_leases = leases;
		}

		internal override async Task<IEnumerable<CollectedItem>> CollectItems()
		{
			var result = new List<CollectedItem>();
			foreach (var sg in await _signatures.GetAll()) {
				var bundle = await _bundles.Find(sg.BundleId);
				if (bundle != null)
				{
					// Only the first lease of the bundle's catalog supplies title and account; the
					// signature is dropped if its bundle is missing or that lease is absent or has
					// no catalog.
					var leases = await _leases.FindLeasesOf(bundle.Catalog.Id);
					var lease = leases.FirstOrDefault();
					if (lease != null && lease.Catalog != null) {
						var info = new DownloadEntityInfo { Title = lease.Catalog.Title, Kind = DownloadEntityKind.SIGNATURE_BUNDLE, AccountId = lease.AccountId};
						var item = new CollectedItem { EntityInfo = info, Ref = sg.BodyRef };
						result.Add(item);
					}
				}
			}
			return result;
		}
	}

	class LicensesCollectTool : ResourceCollectTool
	{
		private ILicensesRepository _licenses;

		private ILeasesRepository _leases;

		public LicensesCollectTool(IObbetroClientApi api, IStorageFileRepository files, ILicensesRepository licenses, ILeasesRepository leases) : base(api, files)
		{
			_licenses = licenses;
			_leases = leases;
		}

		internal override async Task<IEnumerable<CollectedItem>> CollectItems()
		{
			var result = new List<CollectedItem>();
			// A license whose lease is not found or has no catalog is dropped, since title and
			// account come from that lease.
			foreach (var lc in await _licenses.GetAll()) {
				var lease = await _leases.Find(lc.LeaseId);
				if (lease != null && lease.Catalog != null) {
					var info = new DownloadEntityInfo { Title = lease.Catalog.Title, Kind = DownloadEntityKind.LICENSE, AccountId = lease.AccountId};
					var item = new CollectedItem { EntityInfo = info, Ref = lc.Ref };
					result.Add(item);
				}
			}
			return result;
		}
	}

	class SoftwareKeysCollectTool : ResourceCollectTool
	{
		private ISoftwareKeyRepository _skrepo;

		public SoftwareKeysCollectTool(IObbetroClientApi api, IStorageFileRepository files, ISoftwareKeyRepository skrepo) : base(api, files)
		{
			_skrepo = skrepo;
		}

		internal override async Task<IEnumerable<CollectedItem>> CollectItems()
		{
			var result = new List<CollectedItem>();

			var keys = await _skrepo.GetAll ();
			foreach (var item in keys) {
				// Software keys carry no lease here, so title and account are empty strings.
				var info = new DownloadEntityInfo { Title = String.Empty, Kind = DownloadEntityKind.SOFTWARE_KEY, AccountId = String.Empty};
				var cditem = new CollectedItem { EntityInfo = info, Ref = item.Model.Body};
				result.Add (cditem);
			}

			return result;
		}
	}

	class CoversCollectTool : ResourceCollectTool
	{
		private ILeasesRepository _leases;

		public CoversCollectTool(IObbetroClientApi api, IStorageFileRepository files, ILeasesRepository leases) : base(api, files)
		{
			_leases = leases;
		}

		internal override async Task<IEnumerable<CollectedItem>> CollectItems()
		{
			var result = new List<CollectedItem>();
			// Reads every lease through GetAll rather than FindGranted, unlike the bundle
			// collector below.
			foreach (var granted in await _leases.GetAll()) {
				if (granted.Catalog != null && granted.Catalog.Cover != null) {
					var info = new DownloadEntityInfo { Title = granted.Catalog.Title, Kind = DownloadEntityKind.COVER, AccountId = granted.AccountId};
					var item = new CollectedItem { EntityInfo = info, Ref = granted.Catalog.Cover};
					result.Add (item);
				}
			}
			return result;
		}
	}

	class BundlesCollectTool : ResourceCollectTool
	{
		private ILeasesRepository _leases;

		private IBundlesRepository _bundles;

		public BundlesCollectTool(IObbetroClientApi api, IStorageFileRepository files, ILeasesRepository leases, IBundlesRepository bundles) : base(api, files)
		{
			_leases = leases;
			_bundles = bundles;
		}

		internal override async Task<IEnumerable<CollectedItem>> CollectItems()
		{
			var result = new List<CollectedItem>();
			foreach (var granted in await _leases.FindGranted())
			{
				if (granted.Catalog != null)
				{
					var id = granted.Catalog.Id;
					// Only the latest bundle of each granted catalog is collected; older bundles
					// of the same catalog are not fetched here.
					var bundle = await _bundles.GetLatestOf(id);
					if (bundle != null) {
						var info = new DownloadEntityInfo { Title = granted.Catalog.Title, Kind = DownloadEntityKind.CONTENT_BUNDLE, AccountId = granted.AccountId };
						var item = new CollectedItem { EntityInfo = info, Ref = bundle.ResourceId };
						result.Add (item);
					}
				}
			}
			return result;
		}
	}

	public class CollectedItem
	{
		public DownloadEntityInfo EntityInfo { get; set; }
		public ResourceRef Ref { get; set; }

		/// <summary>
		/// Identity is Ref.Id alone, so items of different kinds or titles that share a Ref.Id are
		/// equal, and the HashSet in RunIt handles that resource once.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as CollectedItem;
			return Ref != null && other != null && string.Equals(Ref.Id, other.Ref.Id);
		}

		public override int GetHashCode()
		{
			// A null Ref or null Id hashes to 0 instead of throwing.
			if (Ref == null) return 0;
			if (Ref.Id == null) return 0;
			return Ref.Id.GetHashCode();
		}

		public CollectedItem()
		{
		}
	}

	abstract class ResourceCollectTool : ContentServiceTool
	{
		private IStorageFileRepository _files;

		private IObbetroClientApi _api;

		internal abstract Task <IEnumerable<CollectedItem>> CollectItems ();

		public ResourceCollectTool(IObbetroClientApi api, IStorageFileRepository files)
		{
			_files = files;
			_api = api;
		}

		protected override async Task RunIt()
		{
			// UnionWith keeps the first item seen for each Ref.Id, so a later duplicate's
			// EntityInfo is discarded.
			var ids = new HashSet<CollectedItem>();
			ids.UnionWith(await CollectItems());

			foreach(var rref in ids) {
				try {
					var rid = rref.Ref;
					if (rid.Id == null) continue;
					// An existing entry means the resource was already recorded, and it is not
					// requested again.
					var storing = await _files.Find(rid.Id);
					if (storing != null) {
						continue;
					}

					var file = await _api.GetStorageFile(rid);
					if (file == null) {
						continue;
					}
					// The returned storage file may lack a torrent or a link, and each gap is
					// filled by its own API call before the file is stored.
					if (file.TorrentBase64 == null)
					{
						file.TorrentBase64 = await _api.GetTorrentFile(rid);
					}

					if (file.DownloadLink == null) {
						file.DownloadLink = await _api.GetDownloadLink(rid);
					}

					_files.Store(StorageFileItem.From(rref.EntityInfo, file));
				}
				catch (Exception e) {
					// A failing resource is counted and logged, and the loop moves on; because
					// nothing was stored for it, the next run tries it again.
					MetricsAggregator.Increment(e);
					ServiceLog.Debug("Resource {0} ({1}) request fail {2}", rref.EntityInfo.Kind, rref.Ref?.Id, e.Message);
				}
			}
		}
	}
}
