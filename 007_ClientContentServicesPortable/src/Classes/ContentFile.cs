/*
 * Wraps a caller-supplied stream as a content file: Read and ReadAsync both return that same
 * stream instance, ReadAsync without awaiting anything, and Dispose disposes it.
 */
using System.IO;
using System.Threading.Tasks;
using Client.ContentServices.Portable.Interfaces;

namespace Client.ContentServices.Portable.Classes
{
	public class ContentFile : IContentFile
	{
		readonly Stream _stream;

		public ContentFile(Stream stream)
		{
			_stream = stream;
		}

		public void Dispose()
		{
			_stream.Dispose();
		}

		#region IContentFile implementation
		public virtual Stream Read()
		{
			return _stream;
		}

		public async virtual Task<Stream> ReadAsync()
		{
			return Read();
		}
		#endregion
	}
}
