/*
 * Wraps a native AES implementation from CryptoLib as an ICryptoTransform so it can drive encoding
 * and decoding streams. The constructor opens a native context, and every encrypt or decrypt call
 * goes through it until Dispose frees it. TransformBlock sends whole 16-byte blocks to the native
 * code and keeps trailing bytes in _lastBlock between calls. TransformFinalBlock flushes those
 * held bytes. When padding is on, it adds PKCS#7-style padding on encode, or checks and strips it
 * on decode.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;

namespace Pelteno.ContainerManager.DataEncoders
{
    public class AESCipher : ICryptoTransform, IDisposable
    {
        private const int AESBlockSize = 16;

        public enum CryptoResult
        {
            CryptoOk = 0,
            CryptoBadArgs = -1,
            CryptoNotEnoughMemory = -2,
            CryptoProviderError = -3
        }

        public enum CryptoMode
        {
            CryptoModeCbc = 1,
            CryptoModeEcb = 2,
            CBC = CryptoModeCbc,
        }

        /// <summary>
        /// On the managed side, offsets and lengths are byte positions within the arrays, and every
        /// length passed is a multiple of 16.
        /// </summary>
        [DllImport("CryptoLib")]
        private static extern IntPtr AESContextCreate([In] byte[] key, int keyLen, CryptoMode mode);

        [DllImport("CryptoLib")]
        private static extern void AESContextDestroy(IntPtr cryptoCtx);

        [DllImport("CryptoLib")]
        private static extern int AESEncrypt(IntPtr cryptoCtx, [In] byte[] src, long srcOffset, [Out]byte[] dst, long dstOffset, int len);

        [DllImport("CryptoLib")]
        private static extern int AESDecrypt(IntPtr cryptoCtx, [In] byte[] src, long srcOffset, [Out]byte[] dst, long dstOffset, int len);

        private readonly IntPtr _context;
        private readonly bool _encode;
        /// <summary>
        /// Holds up to two blocks that have not yet been transformed. The second half is filled
        /// only when encode padding adds a whole extra block.
        /// </summary>
        private readonly byte[] _lastBlock;
        /// <summary>
        /// Number of bytes held in _lastBlock, from 0 to 32.
        /// </summary>
        private int _lastBlockUsed;
        private bool _usePadding;

        public AESCipher(byte[] key, CryptoMode mode) : this(key, mode, false, false)
        {
        }

        public AESCipher(byte[] key, CryptoMode mode, bool encode, bool usePadding)
        {
            // A zero handle is treated as failure, and no object is produced.
            _context = AESContextCreate(key, key.Length, mode);
            if (_context == IntPtr.Zero)
                throw new InvalidDataException();
            _encode = encode;
            _lastBlock = new byte[AESBlockSize*2];
            _lastBlockUsed = 0;
            _usePadding = usePadding;
        }

        public void Dispose()
        {
            AESContextDestroy(_context);
        }

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            int result = 0;
            // Tops up a partly held block from the new input first, so the bytes stay in stream
            // order.
            if (_lastBlockUsed < AESBlockSize && _lastBlockUsed > 0)
            {
                var toCopy = Math.Min(inputCount, AESBlockSize - _lastBlockUsed);
                Buffer.BlockCopy(inputBuffer, inputOffset, _lastBlock, _lastBlockUsed, toCopy);
                _lastBlockUsed += toCopy;
                inputOffset += toCopy;
                inputCount -= toCopy;
            }

            // The count reaches 32 only during the final flush after encode padding. Only bytes
            // 0-15 are transformed here, which leaves the count at 16.
            if (_lastBlockUsed == AESBlockSize || _lastBlockUsed == (AESBlockSize * 2))
            {
                result = _encode ? AESEncrypt(_context, _lastBlock, 0, outputBuffer, outputOffset, AESBlockSize) : AESDecrypt(_context, _lastBlock, 0, outputBuffer, outputOffset, AESBlockSize);
                outputOffset += AESBlockSize;
                _lastBlockUsed -= AESBlockSize;
            }

            // Transforms the bulk directly from the input and always keeps back 1 to 16 bytes.
            // With 40 bytes, 24 rounds up to 32, so 32 are transformed and 8 are kept. With 32
            // bytes, 16 are transformed and a full block is kept, so a final block is still there
            // for padding removal.
            if (inputCount > AESBlockSize)
            {
                var toHandleCount = inputCount - AESBlockSize;
                if (toHandleCount % AESBlockSize > 0)
                    toHandleCount += AESBlockSize - toHandleCount % AESBlockSize;
                result += _encode ? AESEncrypt(_context, inputBuffer, inputOffset, outputBuffer, outputOffset, toHandleCount) : AESDecrypt(_context, inputBuffer, inputOffset, outputBuffer, outputOffset, toHandleCount);
                inputCount -= toHandleCount;
                inputOffset += toHandleCount;
            }

            if (inputCount > AESBlockSize)
                throw new CryptoException();

            Buffer.BlockCopy(inputBuffer, inputOffset, _lastBlock, 0, inputCount);
            _lastBlockUsed = inputCount;

            // Sum of the native calls' return values; TransformFinalBlock uses it as the number of
            // bytes written.
            return result;
        }

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            byte[] res = null;
            int transformed = 0;

            if (inputCount > 0)
            {
                // Rounds up to the next multiple of 16, and adds a whole block when the input is
                // already aligned: 20 becomes 32, and 32 becomes 48.
                res = new byte[inputCount + AESBlockSize - inputCount % AESBlockSize];
                transformed = TransformBlock(inputBuffer, inputOffset, inputCount, res, 0);
            }
            // With no input and nothing held, there is no final block, so the result is null.
            if (inputCount == 0 && _lastBlockUsed <= 0)
                return null;
            // Without padding, the held bytes are left untouched and only TransformBlock's output
            // is returned.
            if(!_usePadding)
                return res;

            if (_lastBlockUsed <= 0)
            throw new CryptoException("There is no last block!");
            if (_encode)
            {
                // Pads with N copies of the value N. Holding 5 bytes adds 11 bytes of value 11. A
                // full block of 16 gets a whole extra block of 16s, which fills _lastBlock to 32.
                var toPad = (byte)(AESBlockSize - _lastBlockUsed % AESBlockSize);
                _lastBlockUsed += toPad;
                for (var i = (byte)0; i < toPad; i++)
                    _lastBlock[_lastBlockUsed - i - 1] = toPad;
            }
            else
            {
                // Ciphertext must end on exactly one full held block, which TransformBlock always
                // keeps back.
                if(_lastBlockUsed != AESBlockSize)
                    throw new CryptoException("Invalid padding!");
                // A zero-length call decrypts the held block in place and resets the count to 0.
                TransformBlock(_lastBlock, 0, 0, _lastBlock, 0);
                int i = 1;
                var checkByte = _lastBlock[AESBlockSize - 1];
                // Counts the trailing bytes that match the last byte; the run must be at least as
                // long as the pad value. For a block ending 03 03 03, i is 3, so 13 plaintext
                // bytes are kept.
                for (; i < AESBlockSize && _lastBlock[AESBlockSize - 1 - i] == checkByte; i++) ;
                if(i < checkByte)
                    throw new CryptoException("Padding is invalid and can't be removed");
                _lastBlockUsed = AESBlockSize - checkByte;
            }

            var data = new byte[transformed + _lastBlockUsed];
            if(transformed > 0)
                Buffer.BlockCopy(res, 0, data, 0, transformed);
            if(_encode)
            {
                // Emits the padded data block first. This call transforms bytes 0-15 and moves
                // bytes 16-31 to the front, so the zero-length call after it transforms the pad
                // block.
                if (_lastBlockUsed == AESBlockSize*2)
                {
                    TransformBlock(_lastBlock, AESBlockSize, AESBlockSize, data, transformed);
                    transformed += AESBlockSize;
                }
                TransformBlock(_lastBlock, 0, 0, data, transformed);
            }
            else if (_lastBlockUsed > 0)
                Buffer.BlockCopy(_lastBlock, 0, data, transformed, _lastBlockUsed);

            // Clearing the count lets the same instance start a new message, as CanReuseTransform
            // advertises.
            _lastBlockUsed = 0;

            return data;
        }

        public int InputBlockSize { get { return AESBlockSize; } }
        public int OutputBlockSize { get { return AESBlockSize; } }
        public bool CanTransformMultipleBlocks { get { return true; } }
        public bool CanReuseTransform { get { return true; } }
    }
}
