// Stand-in for the Crc32C.NET package's Crc32C.Crc32CAlgorithm (the package is not served here).
// It hands on to Crc32.NET's Force.Crc32.Crc32CAlgorithm, which computes the same CRC-32C (Castagnoli).
namespace Crc32C
{
    public static class Crc32CAlgorithm
    {
        public static uint Compute(byte[] input, int offset, int length)
        {
            return Force.Crc32.Crc32CAlgorithm.Compute(input, offset, length);
        }

        public static uint Append(uint initial, byte[] input, int offset, int length)
        {
            return Force.Crc32.Crc32CAlgorithm.Append(initial, input, offset, length);
        }
    }
}
