using System;
using System.IO;
using BundlesLibrary.Constants;

namespace BundlesLibrary.Misc
{
	/// <summary>
	/// Преобразования режимов пакета в режимы файловой системы.
	/// </summary>
	public static class BundleModeExtensions
	{
		public static FileAccess ToFileAccess(this BundleAccessMode accessMode)
		{
			return (FileAccess)(int)accessMode;
		}

		/// <summary>
		/// CreateNew maps to FileMode.Create: FileDataProvider re-creates an existing file with it.
		/// </summary>
		public static FileMode ToFileMode(this BundleOpenMode openMode)
		{
			switch (openMode)
			{
				case BundleOpenMode.CreateNew:
					return FileMode.Create;
				case BundleOpenMode.OpenOrCreate:
					return FileMode.OpenOrCreate;
				case BundleOpenMode.Open:
					return FileMode.Open;
				default:
					throw new ArgumentOutOfRangeException("openMode", openMode, null);
			}
		}

		public static FileShare ToFileShare(this BundleShareMode shareMode)
		{
			return (FileShare)(int)shareMode;
		}
	}

	public static class StreamExtensions
	{
		public delegate void CopyStreamCallback(long transferred, long expected);

		/// <summary>
		/// Читает в buffer, пока он не заполнится или поток не кончится; возвращает число прочитанных байт.
		/// </summary>
		public static int ReadFully(this Stream source, byte[] buffer)
		{
			int total = 0;
			int read;
			while (total < buffer.Length && (read = source.Read(buffer, total, buffer.Length - total)) > 0)
				total += read;
			return total;
		}

		/// <summary>
		/// Копирует не более size байт из source в destination, возвращает число скопированных байт.
		/// </summary>
		public static long CopyStreamTo(this Stream source, Stream destination, long size, CopyStreamCallback callback)
		{
			var buffer = new byte[(int)Math.Min(81920, Math.Max(size, 1))];
			long total = 0;
			while (total < size)
			{
				int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, size - total));
				if (read <= 0)
					break;
				destination.Write(buffer, 0, read);
				total += read;
				if (callback != null)
					callback(total, size);
			}
			return total;
		}
	}
}
