/*
 * Wraps a seekable stream with one read block and one pending run of writes, tracking its own
 * position so that Seek touches only that field. Reads first flush pending writes, then serve from
 * the block or refill it at the current position; writes invalidate the block. The wrapper owns
 * the inner stream and disposes it after a final flush.
 */
using System;
using System.IO;

namespace Client.Windows.Common.DataProviders.RemoteStreamSupport
{
    /// <summary>
    /// Keeps one block of the inner stream (readCacheSize bytes) in memory, so that small reads
    /// close together cost one read of the inner stream. Writes are gathered up to
    /// writeCacheSize bytes before they go to the inner stream.
    /// </summary>
    public class CachedStream : Stream
    {
        private readonly Stream _inner;
        private readonly byte[] _readCache;
        private readonly MemoryStream _writeCache = new MemoryStream();
        private readonly int _writeCacheSize;
        private long _readCacheStart;
        private int _readCacheLength;
        private long _writeCacheStart;
        private long _position;

        public CachedStream(Stream inner, int readCacheSize, int writeCacheSize)
        {
            _inner = inner;
            _readCache = new byte[readCacheSize];
            _writeCacheSize = writeCacheSize;
        }

        public override bool CanRead => _inner.CanRead;
        public override bool CanSeek => _inner.CanSeek;
        public override bool CanWrite => _inner.CanWrite;
        /// <summary>
        /// Pending writes past the inner stream's end count toward Length, so a Seek from End sees
        /// them.
        /// </summary>
        public override long Length => Math.Max(_inner.Length, _writeCacheStart + _writeCache.Length);

        public override long Position
        {
            get { return _position; }
            set { Seek(value, SeekOrigin.Begin); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Pending writes go out first so the block refilled below sees them.
            Flush();
            if (_position < _readCacheStart || _position >= _readCacheStart + _readCacheLength)
            {
                _inner.Seek(_position, SeekOrigin.Begin);
                _readCacheStart = _position;
                _readCacheLength = 0;
                int read;
                // Fills the block until it is full or the inner stream ends; a read at the end of
                // the stream returns 0.
                while (_readCacheLength < _readCache.Length &&
                       (read = _inner.Read(_readCache, _readCacheLength, _readCache.Length - _readCacheLength)) > 0)
                    _readCacheLength += read;
                if (_readCacheLength == 0)
                    return 0;
            }
            var cacheOffset = (int)(_position - _readCacheStart);
            // A read stops at the block's end: with a 4096-byte block starting at 0, position 4000
            // and count 200 return 96 bytes, so callers must loop.
            var n = Math.Min(count, _readCacheLength - cacheOffset);
            Buffer.BlockCopy(_readCache, cacheOffset, buffer, offset, n);
            _position += n;
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // A write that does not continue the pending run flushes it first, keeping the run one
            // contiguous range from _writeCacheStart.
            if (_writeCache.Length > 0 && _writeCacheStart + _writeCache.Length != _position)
                Flush();
            if (_writeCache.Length == 0)
                _writeCacheStart = _position;
            _writeCache.Write(buffer, offset, count);
            _position += count;
            // The block may hold bytes this write replaced, so it is dropped.
            _readCacheLength = 0;
            if (_writeCache.Length >= _writeCacheSize)
                Flush();
        }

        public override void Flush()
        {
            if (_writeCache.Length == 0)
                return;
            _inner.Seek(_writeCacheStart, SeekOrigin.Begin);
            _writeCache.WriteTo(_inner);
            _writeCache.SetLength(0);
            _inner.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            var position = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? _position + offset : Length + offset;
            // Seeking past the end is allowed; only a negative target throws.
            if (position < 0)
                throw new IOException("Seek before the beginning of the stream.");
            _position = position;
            return _position;
        }

        public override void SetLength(long value)
        {
            Flush();
            _inner.SetLength(value);
            _readCacheLength = 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Flush();
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
