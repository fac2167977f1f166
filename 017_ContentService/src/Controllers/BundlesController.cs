/*
 * Serves bundle data per catalog: it resolves a bundle by id or by the "latest" mark, checks that
 * the bundle belongs to the requested catalog, and then returns its info, file list, file contents
 * or signatures. Most read methods follow one path: GetThatBundleOrDie loads and checks the
 * bundle, GetReaderFor turns its ResourceId into a native path and gets a reader from the factory,
 * and the reader's result is returned or a not-found exception is thrown when it is null.
 * Signatures skip the reader and are fetched from storage by BodyRef. Two batch methods collect
 * the latest available bundle of each catalog and the stored signatures for each software key and
 * bundle.
 */
#region

using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DalraRex;
using ContentService.Exceptions;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using Portable.Core.Models;

#endregion

namespace ContentService.Controllers
{
    /// <summary>
    /// The Bundle API controller.
    /// </summary>
    public class BundlesController : ControllerBase<IBundlesRepository, Bundle, BundleItem>
    {
        private readonly IResourceStorage _storage;
        private readonly IBundleReaderFactory _factory;
        /// <summary>
        /// The bundleId value that selects the catalog's newest bundle; string.Equals compares
        /// ordinally and case-sensitively, so "Latest" is looked up as an ordinary id.
        /// </summary>
        private const string LatestMark = "latest";
        private readonly ISoftwareKeyRepository _skrepo;

        /// <summary>
        /// Hands the repository entity back as the Bundle the base class works with, without
        /// mapping any fields here.
        /// </summary>
        protected override Bundle Cast(BundleItem entity)
        {
            return entity;
        }

        /// <summary>
        /// Example: ("A", "latest") loads the newest bundle of catalog A, while ("A", "x") finds
        /// bundle x by id alone; if x belongs to catalog B, the ownership check below throws
        /// Forbidden.
        /// </summary>
        protected async Task<BundleItem> GetThatBundleOrDie(string catalogId, string bundleId)
        {
            bool latest = string.Equals(bundleId, LatestMark);
            BundleItem bundle = latest
                ? await _repository.GetLatestOf(catalogId)
                : await _repository.Find(bundleId);

            if (bundle == null)
            {
                // For a latest lookup the message names the catalog, because the bundleId would
                // only read "latest".
                throw new NotFoundContentServiceException(latest
                    ? $"Bundle for a catalogId (\"{catalogId}\") could not be found"
                    : $"Bundle for a bundleId (\"{bundleId}\") could not be found");
            }
            // Find does not filter by catalog, so this comparison is what stops a bundle from
            // being read through another catalog's route.
            if (!string.Equals(bundle.Catalog.Id, catalogId))
            {
                throw new ForbiddenContentServiceException(
                    $"Access to the bundle (\"{bundleId}\") catalog \"{catalogId}\" is denied.");
            }
            return bundle;
        }

        /// <summary>
        /// Constructor for ininteral dependency injection
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="skrepo"></param>
        /// <param name="storage"></param>
        /// <param name="factory"></param>
        internal BundlesController(IBundlesRepository repository,
            ISoftwareKeyRepository skrepo,
            IResourceStorage storage,
            IBundleReaderFactory factory) : base(repository)
        {
            _skrepo = skrepo;
            _storage = storage;
            _factory = factory;
        }

        /// <summary>
        /// Storage is asked whether the resource exists before asking for its path; either a
        /// missing resource or a null path ends in the same not-found exception, so the factory
        /// only ever receives a non-null path.
        /// </summary>
        private async Task<IBundleReader> GetReaderFor(Bundle bundle)
        {
            if (!await _storage.IsExists(bundle.ResourceId))
            {
                throw new NotFoundContentServiceException("Resource for a Bundle.ResourceId (\"{0}\") could not be found",
                    bundle.ResourceId);
            }
            string nativepath = await _storage.GetResourceNativePath(bundle.ResourceId);
            if (nativepath == null)
            {
                throw new NotFoundContentServiceException("Resource for a Bundle.ResourceId (\"{0}\") could not be found",
                    bundle.ResourceId);
            }
            return await _factory.Create(nativepath);
        }

        /// <summary>
        /// GETs the bundle info.
        /// </summary>
        /// <param name="catalogId">The catalog id.</param>
        /// <param name="bundleId">The content identifier.</param>
        /// <returns></returns>
        public async Task<Stream> GetBundleInfo(string catalogId, string bundleId)
        {
            // Each stream or list method repeats this order: resolve and check the bundle, open a
            // reader, then map a null reader result to a not-found exception.
            BundleItem bundle = await GetThatBundleOrDie(catalogId, bundleId);
            IBundleReader reader = await GetReaderFor(bundle);
            Stream result = await reader.GetBundleInfo();
            if (result == null)
            {
                throw new NotFoundContentServiceException("BundleInfo for a bundleId (\"{0}\") could not be found", bundleId);
            }
            return result;
        }

        /// <summary>
        /// GETs the bundle files.
        /// </summary>
        /// <param name="catalogId">The catalog identifier.</param>
        /// <param name="bundleId">The content identifier.</param>
        /// <returns></returns>
        public async Task<string[]> GetBundleFiles(string catalogId, string bundleId)
        {
            BundleItem bundle = await GetThatBundleOrDie(catalogId, bundleId);
            IBundleReader reader = await GetReaderFor(bundle);
            string[] result = await reader.GetFilesList();
            if (result == null)
            {
                throw new NotFoundContentServiceException("FilesList for a bundleId (\"{0}\") could not be found", bundleId);
            }
            return result;
        }

        /// <summary>
        /// GETs the bundle signature.
        /// </summary>
        /// <param name="catalogId">The catalog id.</param>
        /// <param name="bundleId">The content identifier.</param>
        /// <param name="keyNumber">The key identifier.</param>
        /// <returns></returns>
        public async Task<Stream> GetBundleSignature(string catalogId, string bundleId, string keyNumber)
        {
            BundleItem bundle = await GetThatBundleOrDie(catalogId, bundleId);
            // No reader is opened here; keyNumber is passed to the repository as given, and the
            // signature body is read from storage through its BodyRef.
            SignatureItem item = await _repository.GetBundleSignature(bundle, keyNumber);
            if (item == null)
            {
                // The two separate not-found messages tell whether the signature record or its
                // stored body was missing.
                throw new NotFoundContentServiceException("BundleSignature for a bundleId (\"{0}\") could not be found", bundleId);
            }
            Stream result = await _storage.GetResourceStream(item.BodyRef);
            if (result == null)
            {
                throw new NotFoundContentServiceException("ResourceStream for a bundleId (\"{0}\") could not be found", bundleId);
            }
            return result;
        }

        /// <summary>
        /// GETs the bundle's file data.
        /// </summary>
        /// <param name="catalogId">The catalog id.</param>
        /// <param name="bundleId">The content identifier.</param>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public async Task<Stream> GetBundleFileData(string catalogId, string bundleId, string path)
        {
            BundleItem bundle = await GetThatBundleOrDie(catalogId, bundleId);
            IBundleReader reader = await GetReaderFor(bundle);
            // The path goes to the reader unchanged; nothing here checks its form.
            Stream result = await reader.GetFileStream(path);
            if (result == null)
            {
                throw new NotFoundContentServiceException("FileStream for a bundleId (\"{0}\") could not be found", bundleId);
            }
            return result;
        }

        /// <summary>
        /// GETs the bundle's file info.
        /// </summary>
        /// <param name="catalogId">The catalog identifier.</param>
        /// <param name="bundleId">The content identifier.</param>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public async Task<Stream> GetBundleFileInfo(string catalogId, string bundleId, string path)
        {
            BundleItem bundle = await GetThatBundleOrDie(catalogId, bundleId);
            IBundleReader reader = await GetReaderFor(bundle);
            Stream result = await reader.GetFileInfo(path);
            if (result == null)
            {
                throw new NotFoundContentServiceException("FileInfo for a bundleId (\"{0}\") could not be found", bundleId);
            }
            return result;
        }

        /// <summary>
        /// Finds the bundles by catalog identifier.
        /// </summary>
        /// <param name="catalogId">The catalog identifier.</param>
        /// <returns></returns>
        public async Task<IEnumerable<Bundle>> FindByCatalogId(string catalogId)
        {
            // Unlike the single-bundle methods, this performs no ownership check and throws
            // nothing on an empty result; it returns whatever the repository yields.
            return await _repository.FindBundlesOf(catalogId);
        }

        /// <summary>
        /// GETs the bundle.
        /// </summary>
        /// <param name="catalogId">The catalog id.</param>
        /// <param name="bundleId">The content identifier.</param>
        /// <returns></returns>
        public async Task<Bundle> GetThatBundle(string catalogId, string bundleId)
        {
            // Same lookup as the stream methods, but returns the entity itself and never touches
            // storage.
            BundleItem bundle = await GetThatBundleOrDie(catalogId, bundleId);
            if (!string.Equals(bundle.Catalog.Id, catalogId))
            {
                throw new ForbiddenContentServiceException(
                    $"Access to the bundle (\"{bundleId}\") catalog \"{catalogId}\" is denied.");
            }
            return bundle;
        }

        /// <summary>
        /// Awaits one GetLatestOf call per catalog id in turn; a catalog is skipped when it has no
        /// bundle or its latest bundle is not Available, and no older bundle is tried. Example:
        /// ["A", "B"] where A's latest is unavailable yields only B's bundle. A repeated id adds
        /// the same bundle twice.
        /// </summary>
        public async Task<Bundle[]> GetAvailableBundles(string[] catalogIds)
        {
            var result = new List<Bundle>();
            foreach (string cid in catalogIds)
            {
                BundleItem b = await _repository.GetLatestOf(cid);
                if ((b != null)
                    && (b.DownloadStatus.Available == BundleAvailableStatus.Available))
                {
                    result.Add(b);
                }
            }
            return result.ToArray();
        }
        /// <summary>
        /// Collects signatures for every key and bundle id pair, ordered by key and then by bundle;
        /// with 2 keys and 3 available, signed bundles the result holds 6 entries.
        /// </summary>
        public async Task<SignatureInfo[]> GetAvailableSignatures(string[] bundleIds)
        {
            var result = new List<SignatureInfo>();
            // All software keys are loaded once; each key drives a full pass over the bundle ids.
            var keys = await _skrepo.GetAll();
            foreach (var key in keys)
            {
                var keyNumber = key.Model.Number;
                foreach(var bid in bundleIds)
                {
                    // The bundle is looked up again for every key, so the repository sees keys ×
                    // bundleIds Find calls.
                    var bundle = await _repository.Find(bid);
                    // A missing or unavailable bundle is skipped silently here, not reported as
                    // not-found as in GetBundleSignature.
                    if ((bundle != null)
                        && (bundle.DownloadStatus.Available == BundleAvailableStatus.Available))
                    {
                        var signature = await _repository.GetBundleSignature(bundle, keyNumber);
                        if (signature != null)
                        {
                            // The body is read into memory rather than returned as a stream, and a
                            // null body drops that pair from the result.
                            var body = await _storage.GetResourceData(signature.BodyRef);
                            if (body != null)
                            {
                                // The bundle id is recorded as passed in, and the catalog id comes
                                // from the loaded bundle, since no catalog was given.
                                var si = new SignatureInfo(bid, bundle.Catalog.Id, key.Model.Number) { Body = body };
                                result.Add(si);
                            }
                        }
                    }
                }
            }
            return result.ToArray();
        }
    }
}
