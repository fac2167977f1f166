/*
 * Streams data through an ICryptoTransform in one direction, fixed by the mode. In Read mode it
 * pulls raw bytes from the wrapped stream and hands out transformed bytes; in Write mode it
 * buffers incoming bytes and writes out transformed whole blocks. Both directions share one buffer
 * whose first block is scratch space: input sits from offset _blockSize onward, and transformed
 * output is written from offset 0. Seek works only in Read mode and realigns the wrapped stream to
 * a block boundary before refilling. Writers must Close or dispose the stream, because the final
 * block is emitted only there.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Pelteno.ContainerManager.DataEncoders
{
    public class CryptoDataStream : Stream
    {
        public CryptoDataStream(Stream stream, ICryptoTransform transform, CryptoStreamMode mode, int bufferSize)
        {
            _stream = stream;
            _transform = transform;
            _mode = mode;
            _endData = false;
            _position = 0;
            _bufferUse = 0;
            _afterSeek = false;

            switch (mode)
            {
                case CryptoStreamMode.Read:
                    // Read mode measures raw input in the transform's input blocks. Write mode
                    // keeps pending bytes at _bufferPos, just past the reserved first block.
                    _blockSize = transform.InputBlockSize;
                    _bufferPos = 0;
                    break;
                case CryptoStreamMode.Write:
                    _blockSize = transform.OutputBlockSize;
                    _bufferPos = _blockSize;
                    break;
            }

            // Rounds the size up to whole blocks: 100 with 16-byte blocks becomes 112, and the
            // extra reserved block then gives a 128-byte buffer.
            if (bufferSize % _blockSize != 0)
                bufferSize += _blockSize - bufferSize % _blockSize;

            _buffer = new byte[bufferSize + _blockSize];
        }



        public override void Close()
        {
            // _closed makes repeated Close or Dispose calls do nothing.
            if (_closed)
                return;
            _closed = true;

            if (_mode == CryptoStreamMode.Write)
            {
                // Flush transforms all whole blocks first, so TransformFinalBlock only sees the
                // leftover partial block of fewer than _blockSize bytes.
                Flush();

                byte[] finalBlock = _transform.TransformFinalBlock(
                            _buffer, _bufferPos, _bufferUse);

                if (finalBlock != null && finalBlock.Length > 0)
                    _stream.Write(finalBlock, 0, finalBlock.Length);
                
                _bufferUse = 0;
            }

            // The wrapped stream is closed as well, in both modes.
            _stream.Close();
            base.Close();
        }


        public override void Flush()
        {
            if (_mode == CryptoStreamMode.Write &&
                _bufferUse >= _blockSize)
            {
                // Only whole blocks are transformed. With 40 bytes pending and 16-byte blocks, 32
                // are encoded and 8 are moved back to _bufferPos to wait for more data or for
                // Close.
                int encLen = _bufferUse - _bufferUse % _blockSize;

                // Output lands at offset 0 while input starts at _bufferPos, so inside the same
                // buffer the result trails its input by one block.
                int outLen = _transform.TransformBlock(
                    _buffer, _bufferPos, encLen, _buffer, 0);

                _stream.Write(_buffer, 0, outLen);

                if (_bufferUse > encLen)
                {
                    Buffer.BlockCopy(_buffer, _bufferPos + encLen,
                        _buffer, _bufferPos, _bufferUse - encLen);
                }

                _bufferUse -= encLen;
            }
        }


        public override long Seek(long offset, SeekOrigin origin)
        {
            // A write-mode stream cannot seek, whatever CanSeek reports.
            if (_mode != CryptoStreamMode.Read)
                throw new NotSupportedException();

            _bufferUse = 0;
            _bufferPos = 0;
            _endData = false;

            // Length is the wrapped stream's length, and the target position is clamped into the
            // range 0..Length.
            long len = Length;
            long newPos = 0;
            switch (origin)
            {
                case SeekOrigin.Begin:
                    newPos = offset;
                    break;
                case SeekOrigin.Current:
                    newPos = Position + offset;
                    break;
                case SeekOrigin.End:
                    newPos = len + offset;
                    break;
            }

            if (newPos < 0)
                newPos = 0;
            if (newPos > len)
                newPos = len;

            // The wrapped stream is positioned at the start of the target's block, the buffer is
            // refilled, and _bufferPos then skips into that block. For example, seeking to 37 with
            // 16-byte blocks reads from 32 and skips 5 bytes.
            _stream.Seek(newPos - newPos % _blockSize, SeekOrigin.Begin);

            _endData = false;
            _afterSeek = true;
            ReadBuffer();
            _bufferPos = (int)(newPos % _blockSize);
            _position = newPos;

            return newPos;
        }


        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }


        public override int Read(byte[] buffer, int offset, int count)
        {
            int readCount = 0;

            if (_mode != CryptoStreamMode.Read)
                    throw new NotSupportedException();

            while (count > 0)
            {
                // Refills only when every buffered byte has been consumed and the source is not
                // yet exhausted.
                if (_bufferUse <= _bufferPos && !_endData)
                    ReadBuffer();

                int nextCount = Math.Min(count, _bufferUse - _bufferPos);
                // Nothing left after a refill means the end of the data, so a short or zero count
                // is returned.
                if (nextCount <= 0) break;

                Buffer.BlockCopy(_buffer, _bufferPos, buffer, offset, nextCount);

                count -= nextCount;
                offset += nextCount;
                readCount += nextCount;

                _bufferPos += nextCount;
            }

            _position += readCount;

            return readCount;
        }


        private void ReadBuffer()
        {
            _bufferPos = 0;

            // Fills the input area after the reserved block. It loops because one Read on the
            // wrapped stream may return fewer bytes than requested.
            int srcLen = _buffer.Length - _blockSize;
            int curPos = 0;
            int readCount = 0;
            while (curPos < srcLen)
            {
                readCount = 0;

                readCount = _stream.Read(_buffer, _blockSize + curPos,
                                    _buffer.Length - _blockSize - curPos);
                if (readCount <= 0) break;

                curPos += readCount;
            }

            // A partly filled buffer marks the source as exhausted, so this pass uses the final
            // transform.
            if (curPos < _buffer.Length - _blockSize)
                _endData = true;

            // Only whole blocks reach the transform, so 1000 bytes read with 16-byte blocks passes
            // 992.
            curPos -= curPos % _blockSize;

            // Runs at most once per Seek, and only when the refill got data.
            if (_afterSeek && curPos > 0)
            {
                // Burning IV chain
                _transform.TransformBlock(_buffer, _blockSize,
                        0, _buffer, 0);
                _afterSeek = false;
            }

            // Data before the end goes through TransformBlock. The last buffer goes through
            // TransformFinalBlock, and its result is copied to offset 0.
            if (!_endData)
            {
                _bufferUse = _transform.TransformBlock(_buffer, _blockSize,
                        curPos, _buffer, 0);
            }
            else
            {
                byte[] finalBlock = _transform.TransformFinalBlock(
                             _buffer, _blockSize, curPos);

                if (finalBlock != null)
                {
                    // A final block larger than the input area cannot be stored, so it is reported
                    // as a CryptographicException.
                    if (finalBlock.Length > _buffer.Length - _blockSize)
                        throw new CryptographicException();

                    Buffer.BlockCopy(finalBlock, 0, _buffer, 0,
                            finalBlock.Length);
                    _bufferUse = finalBlock.Length;
                }
                else
                    _bufferUse = 0;
            }
        }



        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_mode != CryptoStreamMode.Write)
                throw new NotSupportedException();

            while (count > 0)
            {
                // The room left is the space after the pending bytes; up to bufferSize bytes can
                // be pending before the buffer is full.
                int nextCount = Math.Min(count, (_buffer.Length - _bufferUse - _bufferPos));

                if (nextCount > 0)
                {
                    Buffer.BlockCopy(buffer, offset, _buffer, _bufferUse + _bufferPos,
                            nextCount);
                    offset += nextCount;
                    _bufferUse += nextCount;
                    count -= nextCount;

                    _position += nextCount;
                }

                // A full buffer is flushed, which encodes all whole blocks and frees room for the
                // loop to continue.
                if (_bufferUse + _bufferPos == _buffer.Length)
                    Flush();
            }
        }

        public override bool CanRead
        {
            get { return (_mode == CryptoStreamMode.Read); ; }
        }

        public override bool CanSeek
        {
            get { return _stream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return (_mode == CryptoStreamMode.Write); ; }
        }

        public override long Length
        {
            get { return _stream.Length; }
        }

        public override long Position
        {
            get { return _position; ; }
            // Setting Position performs an absolute Seek, so it also requires Read mode.
            set { Seek(value, SeekOrigin.Begin); }
        }


        private readonly Stream _stream;
        private readonly ICryptoTransform _transform;
        private readonly CryptoStreamMode _mode;
        private readonly int _blockSize;
        private readonly byte[] _buffer;
        /// <summary>
        /// In Read mode this is the next transformed byte to hand out; in Write mode it is the
        /// start of the pending bytes.
        /// </summary>
        private int _bufferPos;
        /// <summary>
        /// Count of valid bytes: transformed output in Read mode, pending input in Write mode.
        /// </summary>
        private int _bufferUse;
        /// <summary>
        /// Set once the wrapped stream returns less than a full buffer, and cleared by Seek.
        /// </summary>
        private bool _endData;
        private long _position;
        /// <summary>
        /// Set by Seek so that the next refill runs the IV burn step.
        /// </summary>
        private bool _afterSeek;
        private bool _closed;
    }
}
