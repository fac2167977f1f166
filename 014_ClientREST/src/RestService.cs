/*
 * Calls a REST service through an HttpClient, joining relative paths to a base address taken from
 * settings. Get, Post, Put, Patch and Delete pass the matching HttpClient method to one of two
 * Execute overloads. Execute sends the call, logs a failing status with its body, asks the
 * injected validator whether to throw, and deserializes the JSON reply into the requested type.
 * GetBytes and GetBytesPartial return raw content as a byte array or a ranged stream. Errors in
 * these paths are rethrown as ClientRestBaseException with the cause kept inside, while Head
 * bypasses the shared client and the wrapping. Url fills "{Name}" placeholders from an object's
 * properties.
 */
using Client.REST.Exceptions;
using Client.REST.Interfaces;
using Newtonsoft.Json;
using Portable.Logger;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Client.REST
{
    public class RestService : IRestService
    {
        /// <summary>
        /// Returns false with an exception to throw when a status code and reason phrase count as
        /// failure; the catch blocks below then wrap that exception.
        /// </summary>
        private readonly IInternalHttpResponseValidator _validator;

        /// <summary>
        /// Builds a fresh HttpClient for this instance when none is supplied.
        /// </summary>
        public RestService(IRestSettings settings, IInternalHttpResponseValidator validator) : this(settings, validator, new HttpClient())
        {
        }


        public RestService(IRestSettings settings, IInternalHttpResponseValidator validator, HttpClient httpClient)
        {
            ServiceUrl = settings.ServiceUri;
            HttpClient = httpClient;
            _validator = validator;
        }

        public virtual string MapUrl(string relativeUrl)
        {
            return string.Format("{0}/{1}", ServiceUrl, relativeUrl);
        }


        public virtual async Task<byte[]> GetBytes(string relativeUrl)
        {
            try
            {
                Log.Trace("Request Bytes Url: {0}", relativeUrl);
                // The validator is skipped here; a failing status is left to GetByteArrayAsync.
                var response = await HttpClient.GetByteArrayAsync(MapUrl(relativeUrl));
                Log.Trace("Response {0} bytes", response.Length);

                return response;
            }
            catch (Exception ex)
            {
                Log.Debug("RequestFailure (GetBytes) {0} {1}", relativeUrl, ex.Message);
                // Any error, including a failed status, reaches callers as ClientRestBaseException
                // with the original as inner.
                throw new ClientRestBaseException(ex.Message, ex);
            }
        }


        public async Task<Stream> GetBytesPartial(string relativeUrl, long from, long to)
        {
            try
            {
                Log.Trace("RequestRange {1}-{2} Url: {0}", relativeUrl, from, to);
                var url = MapUrl(relativeUrl);

                var getRequest = new HttpRequestMessage(HttpMethod.Get, url);
                // The range is inclusive on both ends: from 100 to 199 requests 100 bytes starting
                // at offset 100.
                getRequest.Headers.Range = new RangeHeaderValue(from, to);

                // With ResponseHeadersRead the call returns after the headers, and the body is
                // read later through the returned stream, which the caller owns.
                var response = await HttpClient.SendAsync(getRequest, HttpCompletionOption.ResponseHeadersRead);

                Log.Trace("Response {0} {1} bytes", response.StatusCode, response.Content.Headers.ContentLength);

                ClientRestException ex;
                if (!_validator.CheckSuccess(response.StatusCode, response.ReasonPhrase, out ex))
                {
                    // Raised inside the try, so the catch converts it into
                    // ClientRestBaseException.
                    throw ex;
                }

                return await response.Content.ReadAsStreamAsync();
            }
            catch (Exception ex)
            {
                Log.Debug("RequestFailure (GetBytesPartial) {0} {1}", relativeUrl, ex.Message);
                throw new ClientRestBaseException(ex.Message, ex);
            }
        }


        public virtual async Task<TResponse> Get<TResponse>(string relativeUrl)
        {
            return await Execute<TResponse>(relativeUrl, HttpClient.GetAsync);
        }

        public virtual async Task<TResponse> Post<TResponse>(string relativeUrl, object request)
        {
            return await Execute<TResponse>(relativeUrl, HttpClient.PostAsync, request);
        }

        public virtual async Task<TResponse> Put<TResponse>(string relativeUrl, object request)
        {
            return await Execute<TResponse>(relativeUrl, HttpClient.PutAsync, request);
        }

        public virtual async Task<TResponse> Patch<TResponse>(string relativeUrl, object request)
        {
            // PatchAsync takes a URL and content, so it binds to the Execute overload that
            // serializes request.
            return await Execute<TResponse>(relativeUrl, HttpClient.PatchAsync, request);
        }

        public virtual async Task Delete(string relativeUrl)
        {
            // The reply is deserialized as dynamic and thrown away; only success or an exception
            // reaches the caller.
            await Execute<dynamic>(relativeUrl, HttpClient.DeleteAsync);
        }

        public virtual async Task<bool> Head(string url)
        {
            // Takes an absolute url that is not passed through MapUrl, uses a new HttpClient
            // instead of the HttpClient property, and lets exceptions through unwrapped.
            var response = await new HttpClient().HeadAsync(url);
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Turns request into JSON with Json.NET (null becomes "null"), posts it as UTF-8
        /// application/json through executeAction, then validates and deserializes the reply.
        /// </summary>
        protected virtual async Task<TResponse> Execute<TResponse>(string relativeUrl, Func<string, HttpContent, Task<HttpResponseMessage>> executeAction, object request)
        {
            try
            {
                Log.Trace("Request Url: {0}", relativeUrl);

                var json = JsonConvert.SerializeObject(request);

                Log.Trace("Body {0}", json);

                var httpContent = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await executeAction(MapUrl(relativeUrl), httpContent);

                // The body is logged here because the validator only sees status and reason
                // phrase, so this is the one record of the server's error text.
                if (!response.IsSuccessStatusCode)
                {
                    Log.Trace("Response {0}", response.StatusCode);

                    var body = await response.Content.ReadAsStringAsync();

                    Log.Trace("Body {0}", body);
                }

                ClientRestException ex;
                if (!_validator.CheckSuccess(response.StatusCode, response.ReasonPhrase, out ex))
                {
                    throw ex;
                }

                var result = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<TResponse>(result);
            }
            catch (Exception ex)
            {
                Log.Debug("RequestFailure {0} {1}", relativeUrl, ex.Message);
                throw new ClientRestBaseException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Handles calls without a body, such as GET and DELETE, with the same logging, validation
        /// and deserialization as the overload above.
        /// </summary>
        protected virtual async Task<TResponse> Execute<TResponse>(string relativeUrl, Func<string, Task<HttpResponseMessage>> executeAction)
        {
            try
            {
                Log.Trace("Request Url: {0}", relativeUrl);

                var response = await executeAction(MapUrl(relativeUrl));

                if (!response.IsSuccessStatusCode)
                {
                    Log.Trace("Response {0}", response.StatusCode);

                    var body = await response.Content.ReadAsStringAsync();

                    Log.Trace("Body {0}", body);
                }

                ClientRestException ex;
                if (!_validator.CheckSuccess(response.StatusCode, response.ReasonPhrase, out ex))
                {
                    throw ex;
                }

                var result = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<TResponse>(result);
            }
            catch (Exception ex)
            {
                Log.Debug("RequestFailure {0} {1}", relativeUrl, ex.Message);
                throw new ClientRestBaseException(ex.Message, ex);
            }
        }


        /// <summary>
        /// Substitutes each "{PropertyName}" in template with the property's ToString, matching
        /// case exactly; null values become "". For example, "orders/{id}?page={page}" with new {
        /// id = 7, page = 2 } gives "orders/7?page=2". A null o leaves template untouched, and
        /// unmatched placeholders remain.
        /// </summary>
        public string Url(string template, object o)
        {
            return o == null
                ? template
                : o.GetType().GetRuntimeProperties()
                            .ToDictionary(p => p.Name, p => p.GetValue(o, null))
                            .Aggregate(template, (current, parameter) => current.Replace(string.Format("{{{0}}}", parameter.Key), parameter.Value != null ? parameter.Value.ToString() : ""));
        }


        /// <summary>
        /// Assigned only in the constructor and used by MapUrl as the prefix of every request path.
        /// </summary>
        public string ServiceUrl { get; private set; }

        /// <summary>
        /// The client shared by every request except Head; it is either injected or created by the
        /// shorter constructor.
        /// </summary>
        public HttpClient HttpClient { get; private set; }
    }

}
