/*
 * Builds one HTTP request from a URL, collected headers and an optional body, sends it through a
 * shared HttpClient, and turns the JSON answer into T. The builder methods return the same
 * instance, so calls chain in any order before Get or Post, and each of those two starts the send.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Client.REST.Exceptions;
using Newtonsoft.Json;
using Portable.Logger;

namespace Client.REST
{
    /// <summary>
    /// A fluent REST call: RestFor&lt;T&gt;.To(url).With(header).With(body).Post(). The answer's JSON is read
    /// as T; a non-2xx answer throws the Client.REST exception that RestExceptionConverter maps its status to.
    /// </summary>
    public class RestFor<T>
    {
        /// <summary>
        /// Being static in a generic class, one client exists per closed type, such as
        /// RestFor&lt;Nothing&gt;, and is shared by all its calls.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        private readonly string _url;
        private readonly List<RestHeader> _headers = new List<RestHeader>();
        private object _body;

        private RestFor(string url)
        {
            _url = url;
        }

        public static RestFor<T> To(string url)
        {
            return new RestFor<T>(url);
        }

        public RestFor<T> With(RestHeader header)
        {
            _headers.Add(header);
            return this;
        }

        /// <summary>
        /// A later body replaces an earlier one; a RestHeader argument binds to the header overload
        /// instead, as the more specific match.
        /// </summary>
        public RestFor<T> With(object body)
        {
            _body = body;
            return this;
        }

        public Task<T> Get()
        {
            return Send(HttpMethod.Get);
        }

        public Task<T> Post()
        {
            return Send(HttpMethod.Post);
        }

        private async Task<T> Send(HttpMethod method)
        {
            var message = new HttpRequestMessage(method, _url);
            foreach (var header in _headers)
            {
                // Headers are added unvalidated, and the result of TryAddWithoutValidation is not
                // checked, so a refused header is skipped without error.
                message.Headers.TryAddWithoutValidation(header.Name, header.Value);
            }
            if (_body != null)
            {
                // A null body sends no content; otherwise the body goes as UTF-8 JSON.
                message.Content = new StringContent(JsonConvert.SerializeObject(_body), Encoding.UTF8, "application/json");
            }
            Log.Trace("RestFor {0} {1}", method, _url);
            using (var response = await Client.SendAsync(message))
            {
                ClientRestException error;
                if (!RestExceptionConverter.CheckSuccess(response.StatusCode, response.ReasonPhrase ?? string.Empty, out error))
                {
                    throw error;
                }
                var json = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(json);
            }
        }
    }
}
