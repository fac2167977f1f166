using System;
using System.Text;

namespace BundlesLibrary.Misc
{
	/// <summary>
	/// Кодирует пути записей. Only the plain mode is present: the path cipher is not in the tree.
	/// </summary>
	public sealed class CryptographyManager : IDisposable
	{
		private readonly Encoding _encoding;

		public CryptographyManager(byte[] key, Mode mode, Encoding encoding)
		{
			if (mode == Mode.WithCryptography)
				throw new NotSupportedException("Path encryption is not available.");
			_encoding = encoding;
		}

		public byte[] GetBytes(string value)
		{
			return _encoding.GetBytes(value);
		}

		public string GetString(byte[] bytes)
		{
			return _encoding.GetString(bytes);
		}

		public void Dispose()
		{
		}

		public enum Mode
		{
			WithCryptography,
			WithoutCryptography
		}
	}
}
