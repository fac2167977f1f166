// Stand-in for Microsoft.AspNet.WebApi.Owin's UseWebApi step: each HttpListener request becomes an
// HttpRequestMessage handed to Web API's own System.Web.Http.HttpServer(config) through an
// HttpMessageInvoker, and the HttpResponseMessage is written back as it is produced (streamed:
// status, reason phrase, headers, then the body copied through, chunked when its length is unknown).
// JSON goes through JsonNetFormatter (see there).
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;


namespace Owin
{
    internal class WebApiHandler
    {
        private readonly HttpMessageInvoker _invoker;

        public WebApiHandler(HttpConfiguration configuration)
        {
            var formatters = configuration.Formatters;
            var json = formatters.IndexOf(formatters.JsonFormatter);
            formatters[json] = new JsonNetFormatter();
            _invoker = new HttpMessageInvoker(new HttpServer(configuration));
        }

        public async Task Handle(HttpListenerContext context, Func<Task> next)
        {
            var listenerRequest = context.Request;
            using (var request = new HttpRequestMessage(new HttpMethod(listenerRequest.HttpMethod), listenerRequest.Url))
            {
                // As the OWIN host does, every request has content (an empty body is an empty stream).
                request.Content = new StreamContent(listenerRequest.InputStream);
                foreach (string name in listenerRequest.Headers.AllKeys)
                {
                    var values = listenerRequest.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values))
                        request.Content.Headers.TryAddWithoutValidation(name, values);
                }

                using (var response = await _invoker.SendAsync(request, CancellationToken.None).ConfigureAwait(false))
                {
                    await Write(response, context.Response).ConfigureAwait(false);
                }
            }
        }

        private static async Task Write(HttpResponseMessage message, HttpListenerResponse response)
        {
            response.StatusCode = (int)message.StatusCode;
            if (message.ReasonPhrase != null)
                response.StatusDescription = message.ReasonPhrase;

            var headers = message.Headers.AsEnumerable();
            if (message.Content != null)
                headers = headers.Concat(message.Content.Headers);
            foreach (var header in headers)
            {
                var value = string.Join(", ", header.Value);
                switch (header.Key.ToLowerInvariant())
                {
                    case "content-length":
                    case "transfer-encoding":
                    case "connection":
                    case "keep-alive":
                        break;
                    case "content-type":
                        response.ContentType = value;
                        break;
                    default:
                        response.AddHeader(header.Key, value);
                        break;
                }
            }

            if (message.Content == null)
            {
                response.ContentLength64 = 0;
                return;
            }

            var length = message.Content.Headers.ContentLength;
            if (length.HasValue)
                response.ContentLength64 = length.Value;
            else
                response.SendChunked = true;
            await message.Content.CopyToAsync(response.OutputStream).ConfigureAwait(false);
        }
    }
}
