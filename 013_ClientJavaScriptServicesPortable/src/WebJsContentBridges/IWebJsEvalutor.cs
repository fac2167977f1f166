/*
 * Evaluates a script asynchronously; throwError defaults to true and timeout defaults to null.
 */
using System;
using System.Threading.Tasks;

namespace Client.JavaScriptServices.Portable.WebJsContentBridges
{
	public interface IWebJsEvalutor
	{
		Task<WebJsEvaluateResult> EvaluateJavaScriptAsync(string script, bool throwError = true, TimeSpan? timeout = null);
	}
}
