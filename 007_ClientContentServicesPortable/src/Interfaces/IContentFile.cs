/*
 * Disposable content file giving its data as a stream, synchronously or asynchronously.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Client.ContentServices.Portable.Interfaces
{
	public interface IContentFile : IDisposable
	{
		Stream Read();

		Task<Stream> ReadAsync();
	}
}
