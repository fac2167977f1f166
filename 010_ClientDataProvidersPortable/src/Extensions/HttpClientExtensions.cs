/*
 * Adds PATCH and HEAD request helpers to HttpClient. Every public overload forwards to the private
 * DoAsync with a fixed method name, converting Uri arguments to strings. DoAsync builds one
 * HttpRequestMessage, attaches content when some is given, and sends it with SendAsync.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Client.DataProviders.Portable.Extensions
{
	public static class HttpClientExtensions
	{
		/// <summary>
		/// Content and cancellationToken are optional, so HEAD overloads can omit the body and the
		/// token-free overloads can omit the token.
		/// </summary>
		async static Task<HttpResponseMessage> DoAsync(this HttpClient client, string methodName, string requestUri, HttpContent content = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			// HttpMethod rejects a null or empty method name with an exception before any request
			// is built.
			var method = new HttpMethod(methodName);
			var request = new HttpRequestMessage(method, requestUri);

			// When content is null the request keeps no body, which is how HEAD requests are sent.
			if (content != null)
			{
				request.Content = content;
			}

			// A token equal to default(CancellationToken) cannot be cancelled, so the token-free
			// SendAsync overload behaves the same for it.
			if (cancellationToken != default(CancellationToken))
				return await client.SendAsync(request, cancellationToken);

			return await client.SendAsync(request);
		}

		public static async Task<HttpResponseMessage> PatchAsync(this HttpClient client, string requestUri, HttpContent content)
		{
			return await client.DoAsync("PATCH", requestUri, content);
		}

		public static async Task<HttpResponseMessage> PatchAsync(this HttpClient client, Uri requestUri, HttpContent content)
		{
            // A null Uri throws here on ToString, before DoAsync runs.
            return await client.DoAsync("PATCH", requestUri.ToString(), content);
		}

		public static async Task<HttpResponseMessage> PatchAsync(this HttpClient client, string requestUri, HttpContent content, CancellationToken cancellationToken)
		{
            return await client.DoAsync("PATCH", requestUri, content, cancellationToken);
		}

		public static async Task<HttpResponseMessage> PatchAsync(this HttpClient client, Uri requestUri, HttpContent content, CancellationToken cancellationToken)
		{
            return await client.DoAsync("PATCH", requestUri.ToString(), content, cancellationToken);
        }

		public static async Task<HttpResponseMessage> HeadAsync(this HttpClient client, string requestUri)
		{
            return await client.DoAsync("HEAD", requestUri);
        }

		public static async Task<HttpResponseMessage> HeadAsync(this HttpClient client, Uri requestUri)
		{
            return await client.DoAsync("HEAD", requestUri.ToString());
		}

		public static async Task<HttpResponseMessage> HeadAsync(this HttpClient client, string requestUri, CancellationToken cancellationToken)
		{
            // Null is passed explicitly so the token fills the fourth parameter.
            return await client.DoAsync("HEAD", requestUri, null, cancellationToken);
		}

		public static async Task<HttpResponseMessage> HeadAsync(this HttpClient client, Uri requestUri, CancellationToken cancellationToken)
		{
            return await client.DoAsync("HEAD", requestUri.ToString(), null, cancellationToken);
		}
	}
}
