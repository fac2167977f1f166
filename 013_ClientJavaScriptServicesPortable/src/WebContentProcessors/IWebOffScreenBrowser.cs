/*
 * Describes a disposable offscreen browser that loads a page by URI, exposes a named object to
 * page script, and evaluates JavaScript.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Client.JavaScriptServices.Portable.WebJsContentBridges;

namespace Client.JavaScriptServices.Portable.WebContentProcessors
{
	public interface IWebOffScreenBrowser : IDisposable, IWebJsEvalutor
	{
		Task LoadPageAsync(Uri uri, CancellationToken cancellationToken);
		Task RegisterJsObjectAsync(string objectName, object objectJs);
	}
}
