/*
 * Read-only signature source. It prefers a signature cached in a CacheStorage under a fixed id and
 * otherwise defers to a wrapped Signable.
 */
using System;
using Pelteno.Commons.Storages;
using ContainerManager.Commons;

namespace Pelteno.ContainerManager.Bundles
{
    public class CacheStorageSignableAdapter: Signable
    {
        public CacheStorageSignableAdapter(CacheStorage signaturesStorage, string signatureId, Signable originalSignable )
        {
            _signaturesStorage = signaturesStorage;
            _signatureId = signatureId;
            _originalSignable = originalSignable;

        }

        private readonly CacheStorage _signaturesStorage;
        private readonly string _signatureId;
        private readonly Signable _originalSignable;

        public void writeSignature(byte[] signature)
        {
            // Writing is refused, so signatures can only be read through this adapter.
            throw new NotSupportedException();
        }

        public byte[] readSignature()
        {
            // The cache entry wins whenever it exists, and the original Signable is read only when
            // the id is absent.
            if (_signaturesStorage.IsExist(_signatureId))
                return _signaturesStorage.Get(_signatureId);
            return _originalSignable.readSignature();
        }
    }
}
