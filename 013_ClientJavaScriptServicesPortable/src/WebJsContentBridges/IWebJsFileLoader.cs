/*
 * Reads script files into the given StringWriter and returns a bool result.
 */
using System.IO;
using System.Threading.Tasks;

namespace Client.JavaScriptServices.Portable.WebJsContentBridges
{
	public interface IWebJsFileLoader
	{
		Task<bool> ReadFilesAsync(StringWriter stringWriter);
	}
}
