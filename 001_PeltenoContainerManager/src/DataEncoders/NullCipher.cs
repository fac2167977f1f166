/*
 * Identity transform that copies bytes unchanged, used by the NULL encoder and decoder. Its block
 * sizes of 1 mean CryptoDataStream never rounds counts or holds bytes back, and the same instance
 * can be reused.
 */
using System;
using System.Security.Cryptography;

namespace Pelteno.ContainerManager.DataEncoders
{
    class NullCipher : ICryptoTransform
    {
        public bool CanReuseTransform
        {
            get { return true; }
        }

        public bool CanTransformMultipleBlocks
        {
            get { return true; }
        }

        public int InputBlockSize
        {
            get { return 1; }
        }

        public int OutputBlockSize
        {
            get { return 1; }
        }

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            Buffer.BlockCopy(inputBuffer, inputOffset, outputBuffer, outputOffset, inputCount);
            return inputCount;
        }

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            // Returns a fresh copy. Zero input gives an empty array, so closing a writer with
            // nothing pending writes nothing.
            var output = new byte[inputCount];
            Buffer.BlockCopy(inputBuffer, inputOffset, output, 0, inputCount);
            return output;
        }

        public void Dispose()
        {
        }
    }
}
