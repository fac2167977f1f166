/*
 * Immutable record that pairs a success flag and a message with an untyped result object, all
 * fixed at construction, so callers must cast Result themselves.
 */
namespace Client.JavaScriptServices.Portable.WebJsContentBridges
{
    public class WebJsEvaluateResult
    {
        public WebJsEvaluateResult(bool success, string message, object result)
        {
            Success = success;
            Message = message;
            Result = result;
        }

        public bool Success { get; }
        public string Message { get; }
        public object Result { get; }
    }
}
