using System.IO;

namespace BundlesLibrary.IO
{
	/// <summary>
	/// Создаёт <see cref="DataStream"/> определённой версии поверх потока.
	/// </summary>
	public abstract class DataStreamFactory
	{
		public abstract DataStream Create(Stream stream, byte[] cryptKeyForPath);
	}
}
