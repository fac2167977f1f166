using System.IO;
using System.Threading.Tasks;
using DalraRex;
using ContentService.Exceptions;
using ContentService.Interfaces;
using ContentService.Portable.Entities;

namespace ContentService.Controllers
{
    /// <summary>
    /// Software keys of an account and the key data from the resource storage.
    /// </summary>
    public class KeysController : ControllerBase<ISoftwareKeyRepository, SoftwareKey, SoftwareKeyItem>
    {
        private readonly IResourceStorage _storage;

        internal KeysController(ISoftwareKeyRepository repository, IResourceStorage storage)
            : base(repository)
        {
            _storage = storage;
        }

        protected override SoftwareKey Cast(SoftwareKeyItem entity)
        {
            return entity.Model;
        }

        public async Task<Stream> GetData(string keyNumber)
        {
            var key = await GetOrDie(keyNumber);
            // A key without a Body is never looked up in the storage. That case and a stream the
            // storage does not return end in the same NotFound.
            var stream = string.IsNullOrEmpty(key.Model.Body) ? null : await _storage.GetResourceStream(key.Model.Body);
            if (stream == null)
            {
                throw new NotFoundContentServiceException("KeyData for a keyNumber (\"{0}\") could not be found", keyNumber);
            }
            return stream;
        }
    }
}
