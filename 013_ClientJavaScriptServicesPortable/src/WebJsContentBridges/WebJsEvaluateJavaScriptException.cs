/*
 * Exception type that carries only a message, with no inner exception or extra data.
 */
using System;

namespace Client.JavaScriptServices.Portable.WebJsContentBridges
{
    public class WebJsEvaluateJavaScriptException : Exception
    {
        public WebJsEvaluateJavaScriptException(string message) : base(message)
        {

        }
    }
}
