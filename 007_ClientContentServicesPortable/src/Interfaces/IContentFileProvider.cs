/*
 * Asynchronously resolves a URI to a content file.
 */
using System.Threading.Tasks;

namespace Client.ContentServices.Portable.Interfaces
{
	public interface IContentFileProvider
	{
		Task<IContentFile> GetFileAsync(string uri);
	}
}
