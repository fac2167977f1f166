/*
 * Resolves lordarel addresses into ResourceResult values. Catalog bundle addresses become
 * decrypted file properties, bytes or streams; fixed app pages get a type; legacy or unauthorized
 * addresses get a redirect. Lists of leases, licenses, signatures and bundles are filled by
 * InitState and kept current by content-service events. A catalog's files can be read only after
 * FindInitializedBundleFor has joined its newest bundle, a device key, a matching signature and a
 * license into a key source, cached per catalog under _initGuard. GetResource uses that key source
 * to decrypt properties, whole files or 16-byte-aligned ranges, and serves large files through
 * remote streams cached per address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DalraRex;
using Pelteno.ContainerManager.AttributeSets;
using Pelteno.ContainerManager.DataEncoders;
using Pelteno.ContainerManager.KeySources;
using Pelteno.ContainerManager.Packagers;
using Pelteno.ContainerManager.V2;
using Client.Data.Portable;
using Client.DataProviders.Portable.Interfaces;
using Client.REST.Exceptions;
using Client.Windows.Common.ContentService;
using Client.Windows.Common.DataProviders.Helpers;
using Client.Windows.Common.DataProviders.RemoteStreamSupport;
using Client.Windows.Common.Services;
using Portable.Core.Models;
using Portable.Logger;

namespace Client.Windows.Common.DataProviders
{
	/// <summary>
	/// Each instance holds its own state lists and its own cache of initialized bundles and
	/// streams, so answers depend on which instance is asked.
	/// </summary>
	class ObbetroDataProvider : IResourceDataProvider, IDisposable, IObbetroDataProvider
	{
		private readonly IContentServiceEventMonitor _contentServiceEventMonitor;
		private readonly IAuthorizationProvider _authorizationProvider;
		private readonly ILeaseProvider _leaseProvider;
		private readonly IBundleProvider _bundleProvider;
		private readonly IBundleFileProvider _bundleFileProvider;
		private readonly IOAuth2Provider _oAuth2Provider;
		private readonly IContentItemProvider _contentItemProvider;
		private readonly IKeysService _keysService;


		/// <summary>
		/// Subscribes to ten content-service events here; Dispose removes exactly these ten
		/// handlers, so the monitor keeps this instance reachable until Dispose is called.
		/// </summary>
		public ObbetroDataProvider(IContentServiceEventMonitor contentServiceEventMonitor, IAuthorizationProvider authorizationProvider,
			ILeaseProvider leaseProvider, IBundleProvider bundleProvider, IBundleFileProvider bundleFileProvider, 
			IOAuth2Provider oAuth2Provider, IContentItemProvider contentItemProvider, IKeysService keysService)
		{
			_contentServiceEventMonitor = contentServiceEventMonitor;
			_authorizationProvider = authorizationProvider;
			_leaseProvider = leaseProvider;
			_bundleProvider = bundleProvider;
			_bundleFileProvider = bundleFileProvider;
			_oAuth2Provider = oAuth2Provider;
			_contentItemProvider = contentItemProvider;
			_keysService = keysService;

			contentServiceEventMonitor.LeaseAdded += EventMonitorOnLeaseAdded;
			contentServiceEventMonitor.LeaseRemoved += EventMonitorOnLeaseRemoved;
			contentServiceEventMonitor.LeaseChanged += EventMonitorOnLeaseChanged;
			contentServiceEventMonitor.LicenseAdded += EventMonitorOnLicenseAdded;
			contentServiceEventMonitor.LicenseRemoved += EventMonitorOnLicenseRemoved;
			contentServiceEventMonitor.SignatureAdded += EventMonitorOnSignatureAdded;
			contentServiceEventMonitor.SignatureRemoved += EventMonitorOnSignatureRemoved;
			contentServiceEventMonitor.BundleAdded += EventMonitorOnBundleAdded;
			contentServiceEventMonitor.BundleChanged += EventMonitorOnBundleChanged;
			contentServiceEventMonitor.BundleRemoved += EventMonitorOnBundleRemoved;
		}

		public void Dispose()
		{
			_contentServiceEventMonitor.LeaseAdded -= EventMonitorOnLeaseAdded;
			_contentServiceEventMonitor.LeaseRemoved -= EventMonitorOnLeaseRemoved;
			_contentServiceEventMonitor.LeaseChanged -= EventMonitorOnLeaseChanged;
			_contentServiceEventMonitor.LicenseAdded -= EventMonitorOnLicenseAdded;
			_contentServiceEventMonitor.LicenseRemoved -= EventMonitorOnLicenseRemoved;
			_contentServiceEventMonitor.SignatureAdded -= EventMonitorOnSignatureAdded;
			_contentServiceEventMonitor.SignatureRemoved -= EventMonitorOnSignatureRemoved;
			_contentServiceEventMonitor.BundleAdded -= EventMonitorOnBundleAdded;
			_contentServiceEventMonitor.BundleChanged -= EventMonitorOnBundleChanged;
			_contentServiceEventMonitor.BundleRemoved -= EventMonitorOnBundleRemoved;
		}

		/// <summary>
		/// The four public readers differ only in the flags they pass: info returns properties
		/// only, data adds the decrypted bytes, stream adds a full-file stream, remote stream
		/// forces the cached remote stream, and range passes explicit byte bounds.
		/// </summary>
		public async Task<ResourceResult> GetResourceInfo(Uri resourceUri)
		{
			return await GetResource(resourceUri, false, false);
		}
		public async Task<ResourceResult> GetResourceData(Uri resourceUri)
		{
			return await GetResource(resourceUri, true, false);
		}
		public async Task<ResourceResult> GetResourceStream(Uri resourceUri)
		{
			return await GetResource(resourceUri, false, true);
		}
		public async Task<ResourceResult> GetResourceRemoteStream(Uri resourceUri)
		{
			return await GetResource(resourceUri, false, true, -1, -1, true);
		}
		public async Task<ResourceResult> GetResourceStreamRange(Uri resourceUri, long from, long to)
		{
			return await GetResource(resourceUri, false, true, from, to);
		}

		/// <summary>
		/// Keyed by the full resource address, query included, so two addresses for the same file
		/// get separate streams.
		/// </summary>
		private readonly Dictionary<Uri, CachedStream> _cachedStreams = new Dictionary<Uri, CachedStream>();
		public void ClearCache(Uri bundleUri)
		{
			// The keys are copied to an array first because removing from a Dictionary while
			// enumerating it throws.
			foreach (var key in _cachedStreams.Keys.ToArray())
			{
				// Uri.IsBaseOf drops every stream whose address lies under the bundle address,
				// such as a file address below that bundle.
				if (bundleUri.IsBaseOf(key))
				{
					_cachedStreams.Remove(key);
				}
			}
		} 

		private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1);
		private readonly SemaphoreSlim _initGuard = new SemaphoreSlim(1);
		/// <summary>
		/// Replaced as a whole in RemoveInitialized, so readers must take _initGuard to see a
		/// consistent list.
		/// </summary>
		private IList<InitializedBundle> _initializedBundles = new List<InitializedBundle>();
		private readonly MtsList<Lease> _leases = new MtsList<Lease>();
		private readonly MtsList<LicenseInfo> _licenses = new MtsList<LicenseInfo>();
		private readonly MtsList<SignatureInfo> _signatures = new MtsList<SignatureInfo>();
		private readonly MtsList<Bundle> _bundles = new MtsList<Bundle>();
		/// <summary>
		/// Static, so ResetState calls on all instances are serialized against each other, not only
		/// calls on one instance.
		/// </summary>
		private static readonly SemaphoreSlim SemaphoreLock = new SemaphoreSlim(1);

		public async Task InitState()
		{
			// Without authorization nothing is fetched and the lists stay as they are.
			if (!_authorizationProvider.IsAuthorized)
				return;

			var sw = new Stopwatch();
			sw.Start();
			try
			{
				// Any failure, including the lease request itself, is only logged; InitState never
				// throws for these.
				await UpdateLeasesData((await _leaseProvider.Get()).ToArray());
			}
			catch (Exception e)
			{
				Log.Error("InitState error: {0}", e.Message);
			}
			finally
			{				
				Log.Debug("InitState leave with {0} ms execution time", sw.ElapsedMilliseconds);
			}							
		}

		private async Task UpdateLeasesData(Lease[] leases)
		{
			// Leases are stored before the follow-up requests, so they remain recorded even if
			// fetching bundles or licenses fails below.
			_leases.AddOrReplaceRange(leases);
			try
			{
				// Bundles are requested by catalog id and licenses by lease id, both taken from
				// the same lease array.
				var catIds = leases.Select(l => l.Catalog.Id);
				var bundles = await _bundleProvider.GetAvailableBundles(catIds.ToArray());
				foreach (var b in bundles)
				{
					_bundles.Add(b);
				}
				Log.Info("available bundles: {0}", bundles.Count());

				var leaseIds = leases.Select(l => l.Id);
				var licenses = await _leaseProvider.GetAvailableLicenses(leaseIds.ToArray());
				foreach (var l in licenses)
				{
					_licenses.Add(l);
				}
				Log.Info("available licenses: {0}", licenses.Count());

				// Signatures are fetched last because UpdateSignatures builds its request from the
				// bundles that were just added.
				await UpdateSignatures();
			}
			catch (Exception e)
			{
				Log.Error("Update leases data error: {0}", e.Message);
			}
		}

		private async Task UpdateSignatures(string bundleId = null)
		{
			Log.Info("aquire signatures...");
			// The list's Select takes a predicate here and its result is then projected to ids;
			// with a null bundleId every stored bundle's id is sent.
			var bundlesId = _bundles.Select(b => bundleId == null || b.Id == bundleId).Select(b => b.Id).ToArray();

			if (bundlesId.Length > 0)
			{
				Log.Info("requst signatures");
				var signatures = await _bundleProvider.GetAvailableSignatures(bundlesId);
				foreach (var s in signatures)
				{
					_signatures.Add(s);
					// Raised once per received signature, so one catalog can be reported several
					// times in one update.
					if (OnBundleUpdated != null)
						OnBundleUpdated(this, new BundleUpdatedEventArgs{CatalogId = s.CatalogId});
				}
				Log.Info("available signatures: {0}", signatures.Count());
			}
			else
			{
				Log.Info("ignore signature update: no bundles");
			}

		}

		async void EventMonitorOnLeaseChanged(object sender, LeaseChangedEventArgs e)
		{
			_leases.AddOrReplaceRange(e.Leases);
		}

		async void EventMonitorOnLeaseRemoved(object sender, LeaseChangedEventArgs e)
		{
			_leases.RemoveIf(l => e.Leases.Any(el => string.Equals(el.Id, l.Id)));
		}

		/// <summary>
		/// The leases are stored here and again inside UpdateLeasesData, which then fetches
		/// bundles, licenses and signatures for them.
		/// </summary>
		async void EventMonitorOnLeaseAdded(object sender, LeaseChangedEventArgs e)
		{
			_leases.AddOrReplaceRange(e.Leases);
			Log.Debug("lease added {0}", e.Leases.Count());

			await UpdateLeasesData(e.Leases);
		}

		async void EventMonitorOnLicenseAdded(object sender, LicenseChangedEventArgs ea)
		{			
			Log.Debug("license added catalog {0} key {1}", ea.CatalogId, ea.KeyNumber);
			_licenses.Add(new LicenseInfo(ea.LeaseId, ea.CatalogId, ea.KeyNumber) { Body = ea.Body });
			// Attempts to build the catalog's key source now that a license exists; it returns
			// null if the signature or bundle is still missing.
			FindInitializedBundleFor(ea.CatalogId);
		}

		async void EventMonitorOnLicenseRemoved(object sender, LicenseChangedEventArgs ea)
		{			
			// Removes every license of that lease, whatever its catalog or key number.
			_licenses.RemoveIf(l => string.Equals(l.LeaseId, ea.LeaseId));
		}

		void EventMonitorOnSignatureRemoved(object sender, SignatureChangedEventArgs ea)
		{
			// A signature is matched by both bundle id and key number, so signatures for other
			// device keys on the same bundle stay.
			_signatures.RemoveIf(s => string.Equals(s.BundleId, ea.BundleId) && string.Equals(s.KeyNumber, ea.KeyNumber));				
		}

		async void EventMonitorOnSignatureAdded(object sender, SignatureChangedEventArgs ea)
		{
			Log.Debug("signature added catalog {0} bundle {1} key {2}", ea.CatalogId, ea.BundleId, ea.KeyNumber);
			_signatures.Add(new SignatureInfo(ea.BundleId, ea.CatalogId, ea.KeyNumber) {Body = ea.Body});
			FindInitializedBundleFor(ea.CatalogId);
		}

		void EventMonitorOnBundleRemoved(object sender, BundleChangedEventArgs ea)
		{
			_bundles.RemoveIf(b => string.Equals(b.Id, ea.Bundle.Id));
		}

		/// <summary>
		/// After an 11 second pause it refreshes signatures, drops the catalog's cached
		/// initialization and its signatures, then initializes it again from fresh data. Errors in
		/// that sequence are only logged.
		/// </summary>
		async void EventMonitorOnBundleAdded(object sender, BundleChangedEventArgs ea)
		{
			Log.Debug("bundle added event {0}", ea.Bundle.Id);
			_bundles.Add(ea.Bundle);
			try
			{
			await Task.Delay(11000);
			await UpdateSignatures();			
			await RemoveInitialized(ea.CatalogId);
			await FindInitializedBundleFor(ea.CatalogId);
			}
			catch (Exception e)
			{
				Log.Error("Bundle added update error: {0}", e.Message);
			}
			// Not awaited: signatures are refreshed again 15 seconds and then a further 60 seconds
			// later, with no handling of failures.
			Task.Run(async delegate {
					await Task.Delay(15000);
					await UpdateSignatures();
					await Task.Delay(60000);
					await UpdateSignatures();
			});			
		}

		void EventMonitorOnBundleChanged(object sender, BundleChangedEventArgs ea)
		{
		}

        /// <summary>
        /// Returns null when the address is not a catalog bundle address; otherwise every stored
        /// lease whose catalog id equals the id taken from the address, which may be an empty
        /// array.
        /// </summary>
        public Lease[] GetResourceLeases(Uri resourceUri)
		{
			var r = new Regex("^lordarel://catalog/(?<cat_id>[a-z0-9\\-]+)/bundle");
			var m = r.Match(resourceUri.ToString());
			if (!m.Success) return null;
			var catId = m.Groups["cat_id"].Value;
			return _leases.Select(l => l.Catalog.Id == catId).ToArray();
		}

		/// <summary>
		/// 136314880 bytes is 130 × 1048576, the 130MB named beside its uses: at or above this size
		/// a file or range is served through a remote stream.
		/// </summary>
		const long MagicFileSizeForRemoteDataStream = 136314880;

		private async Task<ResourceResult> GetResource(Uri resourceUri, bool withData, bool withDataStream, long from = -1, long to = -1, bool remoteStream = false)
		{
			var rBundle =
				new Regex("^lordarel://catalog/(?<cat_id>[a-z0-9\\-]+)/bundle/?(?<file_path>[^\\?]+)?(\\?([^&]*&?)(target=(?<target>[a-zA-Z]+)))?");

			// The loop body runs once: every recognized form returns from inside, and the break at
			// its end leads to the NotFound result.
			do
			{
				var bundleRegexMatch = rBundle.Match(resourceUri.ToString());
				if (bundleRegexMatch.Success)
				{
					if (!_authorizationProvider.IsAuthorized)
					{
						// Unauthorized bundle requests are redirected to an OAuth address built
						// from the requested address.
						var authUri = _oAuth2Provider.GetAuthUri(resourceUri);
                        return new ResourceResult { Status = ResourceResultStatus.Moved, Address = authUri, Properties = new Dictionary<string, object>() };
					}
					var catId = bundleRegexMatch.Groups["cat_id"].Value;

					// This may block on _initGuard while a key source is built; a null result
					// means the bundle, key, signature or license is not yet available.
					var bundle = await FindInitializedBundleFor(catId);

					// With no usable bundle the caller is sent to the catalog's download address,
					// which the download pattern further down answers as a waiting page.
					if (bundle == null)
					{
						const string resFormat = Strings.ResourceSchemeName + "://download/{0}/";
						var res = string.Format(resFormat, catId);
                        return new ResourceResult { Status = ResourceResultStatus.Moved, Address = res, Properties = new Dictionary<string, object>() };						
					}

					var ks = bundle.KeySource;
					
					try
					{
						if (bundleRegexMatch.Groups["file_path"].Success)
						{
							// Doubled slashes are collapsed, then leading dots and slashes and any
							// anchor are removed; "./docs//a.html#p2" becomes "docs/a.html".
							string filePath = bundleRegexMatch.Groups["file_path"].Value.Replace("//", "/").TrimStart('.').TrimStart('/');
							var pageAnchorRemoveRegex = new Regex("#.*$");
							filePath = pageAnchorRemoveRegex.Replace(filePath, "");

							// On any error this returns an empty dictionary, so a missing file
							// shows up below as missing properties, not as an exception here.
							var fileProps = await GetBundleFileProperties(catId, bundle.Id, filePath, ks);

							var result = new ResourceResult 
							{ 
								Status = ResourceResultStatus.Ok, 
								Address = resourceUri.ToString(),
                                Owner = _authorizationProvider.IsAuthorized ? _authorizationProvider.Profile.AccountId : null
							};

							// Title is title of bundle, not of file
							if (fileProps.ContainsKey("title") && fileProps["title"] != null && fileProps["title"].Equals(filePath))
							{
								try
								{
									// If the catalog item is not found, the error is logged and
									// the title stays equal to the path; other exceptions reach
									// the outer handlers.
									fileProps["title"] = (await _contentItemProvider.Get(catId)).Title.GetValue();
								}
								catch (NotFoundClientRestException e)
								{
									Log.Error("Title update not-found error: {0}", e.Message);
								}
							}

							// A missing, null or generic octet-stream type is replaced by the type
							// mapped from the file extension; a failed lookup keeps the old value.
							if (!fileProps.ContainsKey("type") || ((fileProps["type"] == null) || fileProps["type"].Equals("application/octet-stream")))
							{
								try
								{
									var ext = Path.GetExtension(filePath);
									fileProps["type"] = Helpers.MimeTypeMap.GetMimeType(ext);
								}
								catch (Exception e)
								{
									Log.Error("Mime type detection error: {0}", e.Message);
								}
							}

							result.Properties = fileProps;
							// Defaults to "self" when the address carries no target parameter.
							result.Properties.Add("target", bundleRegexMatch.Groups["target"].Success ? bundleRegexMatch.Groups["target"].Value : "self");							

							if (withData)
							{
								// Decrypts the whole file in memory; unlike the property readers,
								// failures here propagate to the outer handlers.
								result.Data = await GetBundleFileData(catId, bundle.Id, filePath, ks);									
							}
							if (withDataStream)
							{
								if (from == -1 && to == -1)
								{
									// fetch full data
									var fileProps2 = await GetBundleFileProperties(catId, bundle.Id, filePath, ks);

									// Properties come back empty after any read or decrypt
									// failure, so this turns such a failure into the UnknownError
									// result.
									if (!fileProps2.ContainsKey("size"))
									{
										throw new ArgumentException("bundle file size property is missing");
									}

									var flength = (long)fileProps2["size"];
									if (remoteStream || flength >= MagicFileSizeForRemoteDataStream) // 130MB
									{
										var provider = new BundlePartialDataProvider(this, catId, bundle.Id, flength, filePath, ks);
										// The cache size is a tenth of the file, bounded to 2
										// MiB–20 MiB; a 150 MiB file gets 15 MiB and a 300 MiB
										// file gets 20 MiB.
										var cache = (int)Math.Max(2097152/*2M*/, Math.Min(20971520/*20M*/, flength/10));
										var uri = resourceUri;
										if (!_cachedStreams.ContainsKey(uri))
										{
											var strm = new CachedStream(new RemoteDataStream(provider), cache, cache);
											_cachedStreams.Add(resourceUri, strm);
										}
										// A stream cached earlier for this address is returned as
										// is, with the position it was left at.
										result.DataStream = _cachedStreams[uri];
									}
									else
									{
										var data = await GetBundleFileData(catId, bundle.Id, filePath, ks);
										result.DataStream = new MemoryStream(data);
									}
								}
								else
								{
									var sw = new Stopwatch();
									sw.Start();
									// Получить длину
									var fprops = await GetBundleFileProperties(catId, bundle.Id, filePath, ks);
									sw.Restart();

									// A missing size raises KeyNotFoundException here, which the
									// generic handler turns into UnknownError.
									var flength = (long)fprops["size"];

									// Open-ended bounds are resolved against the file length. With
									// length 1000, from 200 and to -1 give 200–999; from -1 and to
									// 99 give from 900 and to 999.
									if (to == -1 && from != -1)
									{
										to = flength - 1;
									}
									else if (to != -1 && from == -1)
									{
										from = flength - to - 1;
										to = flength - 1;
									}
									else if (from == -1 && to == -1)
									{
										from = 0;
										to = flength - 1;
									}

									var plength = to - from + 1;

									Stream fileStream = null;

									if (remoteStream || plength >= MagicFileSizeForRemoteDataStream) // 130MB
									{
										// This provider is built with the file length and sits on
										// the whole file, and is cached under the address. A later
										// request for the same address reuses the first stream and
										// its length.
										var provider = new BundlePartialDataProvider(this, catId, bundle.Id, flength, filePath, ks);
										// Sized from the requested range, so the first request for
										// an address fixes the cache size for all later uses of
										// that cached stream.
										var cache = (int)Math.Max(2097152/*2M*/, Math.Min(20971520/*20M*/, plength / 10));
										var uri = resourceUri;
										if (!_cachedStreams.ContainsKey(uri))
										{
											var strm = new CachedStream(new RemoteDataStream(provider), cache, cache);
											_cachedStreams.Add(resourceUri, strm);
										}
										// Each range request moves the shared cached stream to its
										// start, so two requests for the same address share one
										// position.
										_cachedStreams[uri].Seek(from, SeekOrigin.Begin);
										fileStream = _cachedStreams[uri];
									}
									else
									{
										fileStream = await GetBundleFileDataPartial(catId, bundle.Id, filePath, from, to, ks);
									}

									// For from 900, to 999 and length 1000 this yields "bytes
									// 900-999/1000", and size becomes 100.
									result.Properties.Add("Content-Range", String.Format("bytes {0}-{1}/{2}", from, to, flength));
									sw.Stop();

									result.Properties["size"] = to - from + 1;
									result.DataStream = fileStream;
								}
							}
							return result;
						}
						else
						{
							// Without a file path the bundle's own properties are read; a
							// non-empty main_file redirects to that file inside the same bundle.
							var bundleProps = await GetBundleProperties(catId, bundle.Id, ks);
							if (bundleProps.ContainsKey("main_file"))
							{
								if (!string.IsNullOrEmpty(bundleProps["main_file"].ToString()))
								{
									const string resFormat = Strings.ResourceSchemeName + "://catalog/{0}/bundle/{1}";
									var res = string.Format(resFormat, catId, bundleProps["main_file"]);
                                    return new ResourceResult { Status = ResourceResultStatus.Moved, Address = res, Properties = new Dictionary<string, object>() };
								}
							}							
						}
					}	
					catch (ClientRestBaseException e)
					{
                        Log.Error("Request failure: {0}",e.Message);
                        return new ResourceResult { 
                            Address = resourceUri.ToString(), 
                            Status = ResourceResultStatus.NetError, 
                            Properties = new Dictionary<string, object> { { "error", e.Message } }
                        };
					}
					catch (Exception e)
					{
						Log.Error("Bundle resource fail: {0}", e.Message);
                        return new ResourceResult { 
                            Address = resourceUri.ToString(), 
                            Status = ResourceResultStatus.UnknownError, 
                            Properties = new Dictionary<string, object> { { "error", e.Message } }
                        };
					}
					// Reached when a bundle address has no file path and no main_file to redirect
					// to.
					return new ResourceResult { Status = ResourceResultStatus.NotFound, Address = resourceUri.ToString(), Properties = new Dictionary<string, object>() };
				}

				// The page patterns are tried before the legacy pattern at the end, which would
				// otherwise take a page name such as settings as a title segment.
				var rCollection = new Regex("^lordarel://collection/*.*$");
				if (rCollection.Match(resourceUri.ToString()).Success)
				{					
					if (!_authorizationProvider.IsAuthorized)
					{
						// Unlike a bundle request, the auth address here is built with no return
						// address.
						var authUri = _oAuth2Provider.GetAuthUri(null);
                        return new ResourceResult { Status = ResourceResultStatus.Moved, Address = authUri, Properties = new Dictionary<string, object>() };															
					}

					var props = new Dictionary<string, object> { { "type", "application/x-pelteno-сollection" } };
                    return new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString(), Properties = props };					
				}
				var rLogin = new Regex("^lordarel://login/*.*$");
				if (rLogin.Match(resourceUri.ToString()).Success)
				{
					var props = new Dictionary<string, object> { { "type", "application/x-pelteno-login" } };

                    return new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString(), Properties = props };
				}
				var rSettings = new Regex("^lordarel://settings/*.*$");
				if (rSettings.Match(resourceUri.ToString()).Success)
				{
					var props = new Dictionary<string, object> { { "type", "application/x-pelteno-settings" } };

                    return new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString(), Properties = props };
				}
				var rAbout = new Regex("^lordarel://about/*.*$");
				if (rAbout.Match(resourceUri.ToString()).Success)
				{
					var props = new Dictionary<string, object> { { "type", "application/x-pelteno-about" } };

                    return new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString(), Properties = props };
				}
				var rLog = new Regex("^lordarel://log/*.*$");
				if (rLog.Match(resourceUri.ToString()).Success)
				{
					var props = new Dictionary<string, object> { { "type", "application/x-pelteno-log" } };

                    return new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString(), Properties = props };
				}
				var rDownloads = new Regex("^lordarel://downloads/*.*$");
				if (rDownloads.Match(resourceUri.ToString()).Success)
				{
					var props = new Dictionary<string, object> { { "type", "application/x-pelteno-downloads" } };

                    return new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString(), Properties = props };
				}
				var rUpdate = new Regex("^lordarel://update/*.*$");
				if (rUpdate.Match(resourceUri.ToString()).Success)
				{
					var props = new Dictionary<string, object> { { "type", "application/x-pelteno-update" } };

                    return new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString(), Properties = props };
				}
				var rfeed = new Regex("^lordarel://feed/*.*$");
				if (rfeed.Match(resourceUri.ToString()).Success)
				{
					var props = new Dictionary<string, object> { { "type", "application/x-pelteno-feed" } };

                    return new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString(), Properties = props };
				}
				var rNewpage = new Regex("^lordarel://newpage/*.*$");
				if (rNewpage.Match(resourceUri.ToString()).Success)
				{
					var props = new Dictionary<string, object> { { "type", "application/x-pelteno-newpage" } };

                    return new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString(), Properties = props };
				}
				var rAppinfo = new Regex("^lordarel://appinfo/*.*$");
				if (rAppinfo.Match(resourceUri.ToString()).Success)
				{
					var props = new Dictionary<string, object> { { "type", "application/x-pelteno-appinfo" } };

                    return new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString(), Properties = props };
				}
				var rDownload = new Regex(@"^lordarel://download/(?<catalogId>[\w\-]+)/$");
				if (rDownload.Match(resourceUri.ToString()).Success)
				{
					var props = new Dictionary<string, object> { { "type", "application/x-pelteno-waitcatalog" } };

                    return new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString(), Properties = props };
				}

				var rLegacyBundle = new Regex("^lordarel:/{2,3}(?<title>[^/]+)/(?<cat_id>[a-z0-9\\-]+)(/(?<file_path>[^\\?]+)(\\?(?<query>.*))?)?$");
				var m = rLegacyBundle.Match(resourceUri.ToString());
				if (m.Success)
				{
					var catId = m.Groups["cat_id"].Value;
					var filePath = m.Groups["file_path"].Success ? m.Groups["file_path"].Value : null;
					var query = m.Groups["query"].Success ? m.Groups["query"].Value : null;
										
					var redirectLink = string.Format(Strings.ResourceSchemeName + "://catalog/{0}/bundle/", catId);
					if (filePath != null)
					{
						redirectLink = redirectLink + filePath;
					}
					if (query != null)
					{
						redirectLink = redirectLink + "?" + query;
					}

                    return new ResourceResult { Status = ResourceResultStatus.Moved, Address = redirectLink, Properties = new Dictionary<string, object>() };
				}

				break;
			}
			while (true);

            return new ResourceResult { Status = ResourceResultStatus.NotFound, Address = resourceUri.ToString(), Properties = new Dictionary<string, object>() };
		}

		/// <summary>
		/// Fetches the whole encrypted file and decrypts it with the file's own key; the error is
		/// logged and rethrown.
		/// </summary>
		private async Task<byte[]> GetBundleFileData(string catalogId, string bundleId, string filePath, KeySource keySource)
		{
			try
			{
				var props = await _bundleFileProvider.GetFileData(catalogId, bundleId, filePath);
				var plainProps = DecryptFileProps(props, filePath, keySource);
				return plainProps;
			}
			catch (Exception e)
			{
				Log.Error("Get bundle data error: {0}", e.Message);
				throw;
			}
		}

		/// <summary>
		/// Widens the range to whole 16-byte blocks before decrypting. For from 37 and to 100,
		/// offset is 5, so 32–111 is fetched (five blocks), and the result is positioned at byte 5
		/// so reading starts at file byte 37.
		/// </summary>
		private async Task<Stream> GetBundleFileDataPartial(string catalogId, string bundleId, string filePath, long from, long to, KeySource keySource)
		{
			try
			{
				var from2 = from;
				var offset = from2 % 16;
				from2 = from2 - offset;

				var to2 = to;
				// to2 is pushed up to the last byte of its block; to 100 gives (101 % 16) = 5, so
				// 11 is added and to2 becomes 111.
				if ((to2 + 1) % 16 != 0)
				{
					to2 += 16 - ((to2 + 1) % 16);
				}

				var sw2 = new Stopwatch();
				sw2.Start();

				using (var cipher = new AESCipher(keySource.getFileKey(filePath), AESCipher.CryptoMode.CBC)) 
				using (var stream = await _bundleFileProvider.GetFileDataPartial(catalogId, bundleId, filePath, from2, to2))
				using (var cryptoDataStream = new CryptoDataStream(stream, cipher, CryptoStreamMode.Read, 4096))
				{
					var plainStream = new MemoryStream();
					cryptoDataStream.CopyTo(plainStream);

					// A decrypted result under 16 bytes is zero-extended to 16 by
					// MemoryStream.SetLength.
					if (plainStream.Length < 16)
					{
						plainStream.SetLength(16);
					}

					// The bytes after the requested end up to the block boundary remain in the
					// returned stream.
					plainStream.Seek(offset, System.IO.SeekOrigin.Begin);

					return plainStream;
				}
			}
			catch (Exception e)
			{
				Log.Error("Get bundle file partial data error: {0}", e.Message);
				throw;
			}
		}

		/// <summary>
		/// Bundle properties are decrypted with the attributes key, not a file key; any failure
		/// yields an empty dictionary.
		/// </summary>
		private async Task<IDictionary<string, object>> GetBundleProperties(string catalogId, string bundleId, KeySource keySource)
		{
			try
			{
				var props = await _bundleProvider.GetInfo(catalogId, bundleId);
				var plainProps = DecryptProps(props, keySource);

				return BytesToProps(plainProps);
			}
			catch (Exception e)
			{
				Log.Error("Get bundle properties error: {0}", e.Message);
				return new Dictionary<string, object>();
			}
		}

		/// <summary>
		/// File properties are decrypted with the key for this path; any failure yields an empty
		/// dictionary, which callers treat as missing properties.
		/// </summary>
		private async Task<IDictionary<string, object>> GetBundleFileProperties(string catalogId, string bundleId, string filePath, KeySource keySource)
		{
			try
			{
				var props = await _bundleFileProvider.GetFileInfo(catalogId, bundleId, filePath);
				var plainProps = DecryptFileProps(props, filePath, keySource);

				return BytesToProps(plainProps);
			}
			catch (Exception e)
			{
				Log.Error("Get file properties error: {0}", e.Message);
				return new Dictionary<string, object>();
			}
		}

		/// <summary>
		/// The decrypted bytes are unpacked as JSON into an attribute set, and each attribute name
		/// becomes a dictionary key with its value.
		/// </summary>
		private IDictionary<string, object> BytesToProps(byte[] plainData)
		{
			var plainPropsUnpacker = AttributePackagersFactory.createAttributesPackager("JSON");
			var propsCollection = new MemAttributeSet();
			plainPropsUnpacker.unpack(plainData, propsCollection);

			return propsCollection.getAttributeNames().ToDictionary(name => name, propsCollection.getAttribute);
		}

		private byte[] DecryptProps(byte[] props, KeySource keySource)
		{
			using (var stream = new MemoryStream(props))
			using (var decoder = DataEncodersFactory.getInstance("AES").getDecoder(keySource.getAttributesKey(), stream))
			using (var resStream = new MemoryStream())
			{
				decoder.CopyTo(resStream);
				return resStream.ToArray();
			}
		}

		private byte[] DecryptFileProps(byte[] props, string filePath, KeySource keySource)
		{
			using (var stream = new MemoryStream(props))
			using (var decoder = DataEncodersFactory.getInstance("AES").getDecoder(keySource.getFileKey(filePath), stream))
			using (var resStream = new MemoryStream(props.Length + 16))
			{
				decoder.CopyTo(resStream);
				return resStream.ToArray();
			}
		}

		/// <summary>
		/// Holds _initGuard while collecting, so it waits for any initialization or removal in
		/// progress.
		/// </summary>
		public async Task<BundleInitializationArtifacts> GetBundleArtifacts(string catalogId)
		{
			await _initGuard.WaitAsync();
			try
			{
				return await GetBundleArtifactsInternal(catalogId);
			}
			finally
			{
				_initGuard.Release();
			}
		}

		/// <summary>
		/// Takes no lock itself; FindInitializedBundleFor calls this one while already holding
		/// _initGuard, since the public wrapper would wait on that same non-reentrant semaphore
		/// forever.
		/// </summary>
		async Task<BundleInitializationArtifacts> GetBundleArtifactsInternal(string catalogId)
		{
			var res = BundleInitializationArtifacts.UnknownBundle();
			// Of all stored bundles for the catalog, the one with the highest Version is chosen;
			// null if there are none.
			res.Bundle = _bundles.Select(b => b.Catalog.Id == catalogId).OrderByDescending(b => b.Version).FirstOrDefault();
			res.DeviceKey = await _keysService.FindAcceptableKey(null);
			// A signature must match the catalog, the device key number and the chosen bundle id;
			// a license needs only catalog and key number.
			if (res.DeviceKey != null && res.Bundle != null)
				res.Signature = _signatures.Select(s => s.CatalogId == catalogId && s.KeyNumber == res.DeviceKey.Number && s.BundleId == res.Bundle.Id).FirstOrDefault();
			if (res.DeviceKey != null)
				res.License = _licenses.Select(l => l.CatalogId == catalogId && l.KeyNumber == res.DeviceKey.Number).FirstOrDefault();			
			return res;
		}

		/// <summary>
		/// Dropping both the cached key source and the catalog's signatures makes the next
		/// FindInitializedBundleFor fetch signatures again and rebuild the key source.
		/// </summary>
		public async Task RemoveInitialized(string catalogId) {
			await _initGuard.WaitAsync();
			try {
				// A new list is built and assigned, so a list obtained before this call keeps the
				// removed entries.
				_initializedBundles = new List<InitializedBundle>(_initializedBundles.Where(ib => ib.Bundle.Catalog.Id != catalogId));
				_signatures.RemoveIf(si => si.CatalogId == catalogId);
				Log.Error("Initialized bundle removed for catalog {0} ", catalogId);
			} catch (Exception e) {
				Log.Error("Remove Initialized Bundle error: {0}", e.Message);
				AppMetrics.MetricsAggregator.Increment(e);
			} finally {
				_initGuard.Release();
			}		
		}

		/// <summary>
		/// Returns the cached key source if present; otherwise it refreshes signatures, gathers
		/// artifacts and builds one. Any failure or incomplete artifacts yields null, and the
		/// attempt is repeated on the next call.
		/// </summary>
		public async Task<InitializedBundle> FindInitializedBundleFor(string catalogId)
		{
			await _initGuard.WaitAsync();
			try
			{
				var initialized = _initializedBundles.FirstOrDefault(ib => ib.Bundle.Catalog.Id == catalogId);
				if (initialized != null)
				{
					return initialized;
				}
				await UpdateSignatures();
				var artifacts = await GetBundleArtifactsInternal(catalogId);

				if (!artifacts.IsCompleteness) return null;

				// The key data for the device key is needed to read the master key; without it the
				// bundle stays uninitialized.
				var keyData = await _keysService.GetKeyData(artifacts.DeviceKey.Number);
				if (keyData == null) return null;
				using (var sk2 = new SkV2Api(keyData))
				{
					try
					{
						// The master key comes from the license body and the signature body
						// together, read with the device key data.
						var masterKey = sk2.ReadMasterKey(artifacts.License.Body, artifacts.Signature.Body);

						var keySource = KeySourceFactory.createKeySource("GRD_V1");
						keySource.setMasterKey(masterKey);
						initialized = new InitializedBundle(artifacts.Bundle, keySource);
						// Cached only after the key source is fully set up, so a failed attempt
						// leaves nothing behind for this catalog.
						_initializedBundles.Add(initialized);
					}
					catch (Exception e)
					{
						Log.Error("Bundle initialization error: {0}", e.Message);
						return null;
					}
				}
				// Raised while _initGuard is still held, so a handler that awaits anything taking
				// that guard would wait until this call returns.
				if (OnBundleInit != null)
					OnBundleInit(this, new BundleInitEventArgs { Bundle = artifacts.Bundle });

				return initialized;
			}
			catch (Exception ee)
			{
				Log.Error("Bundle preparation error: {0}", ee.Message);
				AppMetrics.MetricsAggregator.Increment(ee);
				return null;
			}
			finally
			{
				_initGuard.Release();
			}
		}

		public async Task ResetState()
		{
			// Clears the fetched lists and initialized bundles, but not leases or cached streams,
			// then refills through InitState.
			await SemaphoreLock.WaitAsync();
			try
			{
				_signatures.Clear();
				_licenses.Clear();
				_bundles.Clear();
				_initializedBundles.Clear();

				await InitState();
			}
			finally
			{
				SemaphoreLock.Release();
			}
		}

		private async Task<InitializedBundle> GetInitializedBundleAsync(string catalogId)
		{
			await _initGuard.WaitAsync();
			try
			{
				return _initializedBundles.FirstOrDefault(ib => ib.Bundle.Catalog.Id == catalogId);
			}
			finally
			{
				_initGuard.Release();
			}

		}

		/// <summary>
		/// Feeds RemoteDataStream with decrypted ranges of one file, fetching each range on demand
		/// through the owning provider.
		/// </summary>
		private class BundlePartialDataProvider : IPartialDataProvider
		{
			private string _catalogId;
			private string _bundleId;
			private string _filePath;
			private long _length;
			private KeySource _keySource;
			private ObbetroDataProvider _dataProvider;

			public BundlePartialDataProvider(ObbetroDataProvider dataProvider, string catalogId, string bundleId, long length, string filePath, KeySource keySource)
			{
				_dataProvider = dataProvider;
				_catalogId = catalogId;
				_bundleId = bundleId;
				_filePath = filePath;
				_keySource = keySource;
				_length = length;
			}

			public Stream GetPartialData(long from, long to)
			{
				// Blocks the calling thread until the range has been fetched and decrypted;
				// failures surface as AggregateException from Result.
				return Task.Factory.StartNew(() => _dataProvider.GetBundleFileDataPartial(_catalogId, _bundleId, _filePath, from, to, _keySource).Result).Result;
			}

			/// <summary>
			/// Fixed when the provider is built, from the file size read at that time.
			/// </summary>
			public long Length
			{
				get { return _length; }
			}
		}


		/// <summary>
		/// Raised with the bundle each time FindInitializedBundleFor builds and caches a new key
		/// source.
		/// </summary>
		public event EventHandler<BundleInitEventArgs> OnBundleInit;
		/// <summary>
		/// Raised from UpdateSignatures once for every signature received, with that signature's
		/// catalog id.
		/// </summary>
		public event EventHandler<BundleUpdatedEventArgs> OnBundleUpdated;
	}
}
