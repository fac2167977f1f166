/*
 * Adapts the static RestExceptionConverter.CheckSuccess to the IInternalHttpResponseValidator
 * interface, so callers can check a status code through an injected instance.
 */
using System.Net;
using Client.REST.Exceptions;
using Client.REST.Interfaces;

namespace Client.DataProviders.Portable.Classes.RestApi
{
    public class InternalHttpResponseValidator : IInternalHttpResponseValidator
    {
        public bool CheckSuccess(HttpStatusCode statusCode, string packedResponseServicePhrase, out ClientRestException exception)
        {
            return RestExceptionConverter.CheckSuccess(statusCode, packedResponseServicePhrase, out exception);
        }
    }
}
