using System.IO;
using System.Threading.Tasks;
using DalraRex;
using ContentService.Exceptions;
using ContentService.Interfaces;
using ContentService.Portable.Entities;

namespace ContentService.Controllers
{
    /// <summary>
    /// Catalogues of the stored leases and their covers from the resource storage.
    /// </summary>
    public class CatalogController : ControllerBase<ICatalogRepository, Catalog, CatalogItem>
    {
        private readonly IResourceStorage _storage;

        internal CatalogController(ICatalogRepository repository, IResourceStorage storage)
            : base(repository)
        {
            _storage = storage;
        }

        protected override Catalog Cast(CatalogItem entity)
        {
            return entity;
        }

        public async Task<Stream> GetCoverOf(string catalogId)
        {
            var catalog = await GetOrDie(catalogId);
            var stream = string.IsNullOrEmpty(catalog.Cover) ? null : await _storage.GetResourceStream(catalog.Cover);
            if (stream == null)
            {
                throw new NotFoundContentServiceException("Cover for a catalogId (\"{0}\") could not be found", catalogId);
            }
            return stream;
        }

        public async Task<bool> IsCoverExists(string catalogId)
        {
            var catalog = await _repository.Find(catalogId);
            return catalog != null && !string.IsNullOrEmpty(catalog.Cover) && await _storage.IsExists(catalog.Cover);
        }
    }
}
