/*
 * Copies value-type structures to and from byte arrays by marshalling them through a temporary
 * block of unmanaged memory, and reads or writes them on streams. Each unmanaged block is freed in
 * a finally, even when marshalling throws.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using BundlesLibrary.IO;

namespace BundlesLibrary.Misc
{
	/// <summary>
	/// Преобразует структуры в байты и обратно через маршалинг.
	/// </summary>
	public static class SpecialStructureConverter
	{
		public static byte[] ToBytes<T>(T structure) where T : struct
		{
			byte[] buffer = null;
			GetBytes(structure, ref buffer, 0);
			return buffer;
		}

		public static int GetBytes<T>(T structure, ref byte[] buffer, int offset) where T : struct
		{
			int size = Marshal.SizeOf(typeof(T));
			// Only a null buffer is allocated here, at offset plus size; a given buffer is written
			// as it is.
			if (buffer == null)
				buffer = new byte[offset + size];
			IntPtr ptr = Marshal.AllocHGlobal(size);
			try
			{
				Marshal.StructureToPtr(structure, ptr, false);
				Marshal.Copy(ptr, buffer, offset, size);
			}
			finally
			{
				Marshal.FreeHGlobal(ptr);
			}
			return size;
		}

		public static T[] FromBytes<T>(byte[] buffer, int count, int sizeOf) where T : struct
		{
			// The element count is count divided by sizeOf, rounded down: count 10 with sizeOf 4
			// gives two items and ignores bytes 8 and 9.
			var result = new T[count / sizeOf];
			IntPtr ptr = Marshal.AllocHGlobal(sizeOf);
			try
			{
				for (int i = 0; i < result.Length; i++)
				{
					Marshal.Copy(buffer, i * sizeOf, ptr, sizeOf);
					result[i] = (T)Marshal.PtrToStructure(ptr, typeof(T));
				}
			}
			finally
			{
				Marshal.FreeHGlobal(ptr);
			}
			return result;
		}
	}

	/// <summary>
	/// Пишет и читает структуры в потоке.
	/// </summary>
	public static class SpecialStructReadWriter
	{
		public static long Write<T>(Stream stream, T structure) where T : struct, ISpecialStructure
		{
			byte[] bytes = structure.ToBytes();
			stream.Write(bytes, 0, bytes.Length);
			return bytes.Length;
		}

		public static bool TryReadSeek<T>(Stream stream, long offset, int size, out T structure) where T : struct
		{
			structure = default(T);
			// The offset is absolute, from the start of the stream; on a short read structure
			// stays default and false is returned.
			stream.Seek(offset, SeekOrigin.Begin);
			var buffer = new byte[size];
			if (stream.ReadFully(buffer) != size)
				return false;
			structure = SpecialStructureConverter.FromBytes<T>(buffer, size, size)[0];
			return true;
		}
	}
}
