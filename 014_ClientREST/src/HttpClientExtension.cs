namespace Client.REST
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;

    /// <summary>The http client extension.</summary>
    public static class HttpClientExtension
    {
        /// <summary>Sends a http request.</summary>
        /// <param name="client">The client.</param>
        /// <param name="methodName">The http method name.</param>
        /// <param name="requestUri">The URI for http request.</param>
        /// <param name="content">The content of request.</param>
        /// <param name="cancellationToken">The task cancellation token.</param>
        /// <returns>Response message result.</returns>
        private static async Task<HttpResponseMessage> DoAsync(
            this HttpClient client,
            string methodName,
            string requestUri,
            HttpContent content = null,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // HttpMethod takes any verb string, which is how PATCH and HEAD are sent even though
            // HttpClient has no dedicated methods for them.
            var method = new HttpMethod(methodName);
            // The string is parsed as a relative or absolute URI here; a relative one is resolved
            // against the client's BaseAddress when sent.
            var message = new HttpRequestMessage(method: method, requestUri: requestUri);
            // A null body leaves Content unset, so HEAD and a PATCH without content send no entity
            // body.
            if (content != null)
            {
                // The request message takes this content and disposes it with the request, so
                // callers should not reuse the same HttpContent for a second send.
                message.Content = content;
            }

            // A token equal to default (CancellationToken.None) takes the overload without a
            // token, so the request can only be cancelled by the client's own timeout or
            // CancelPendingRequests; any real token is passed through.
            if (cancellationToken != default(System.Threading.CancellationToken))
            {
                return await client.SendAsync(message, cancellationToken);
            }

            // The response is returned whatever its status code; callers must check
            // IsSuccessStatusCode themselves.
            return await client.SendAsync(message);
        }

        /// <summary>Sends a http PATCH request.</summary>
        /// <param name="client">http client.</param>
        /// <param name="requestUri">The URI for http request.</param>
        /// <param name="content">The content of request.</param>
        /// <returns>Response message result.</returns>
        public static async Task<HttpResponseMessage> PatchAsync(
            this HttpClient client,
            string requestUri,
            HttpContent content)
        {
            return await client.DoAsync(methodName: "PATCH", requestUri: requestUri, content: content);
        }

        /// <summary>Sends a http PATCH request.</summary>
        /// <param name="client">http client.</param>
        /// <param name="requestUri">The URI for http request.</param>
        /// <param name="content">The content of request.</param>
        /// <returns>Response message result.</returns>
        public static async Task<HttpResponseMessage> PatchAsync(this HttpClient client, Uri requestUri, HttpContent content)
        {
            // The Uri is turned back into a string and reparsed inside DoAsync; a null requestUri
            // throws NullReferenceException here rather than ArgumentNullException.
            return await client.DoAsync(methodName: "PATCH", requestUri: requestUri.OriginalString, content: content);
        }

        /// <summary>Sends a http PATCH request.</summary>
        /// <param name="client">http client.</param>
        /// <param name="requestUri">The URI for http request.</param>
        /// <param name="content">The content of request.</param>
        /// <param name="cancellationToken">The task cancellation token.</param>
        /// <returns>Response message result.</returns>
        public static async Task<HttpResponseMessage> PatchAsync(
            this HttpClient client,
            string requestUri,
            HttpContent content,
            System.Threading.CancellationToken cancellationToken)
        {
            return await client.DoAsync(methodName: "PATCH", requestUri: requestUri, content: content, cancellationToken: cancellationToken);
        }

        /// <summary>Sends a http PATCH request.</summary>
        /// <param name="client">http client.</param>
        /// <param name="requestUri">The URI for http request.</param>
        /// <param name="content">The content of request.</param>
        /// <param name="cancellationToken">The task cancellation token.</param>
        /// <returns>Response message result.</returns>
        public static async Task<HttpResponseMessage> PatchAsync(
            this HttpClient client,
            Uri requestUri,
            HttpContent content,
            System.Threading.CancellationToken cancellationToken)
        {
            // Passing CancellationToken.None here behaves the same as the overload without a
            // token.
            return await client.DoAsync(methodName: "PATCH", requestUri: requestUri.OriginalString, content: content, cancellationToken: cancellationToken);
        }

        /// <summary>Sends a http HEAD request.</summary>
        /// <param name="client">http client.</param>
        /// <param name="requestUri">The URI for http request.</param>
        /// <returns>Response message result.</returns>
        public static async Task<HttpResponseMessage> HeadAsync(this HttpClient client, string requestUri)
        {
            // Both optional arguments keep their defaults: no body and no cancellation token.
            return await client.DoAsync("HEAD", requestUri);
        }

        /// <summary>Sends a http HEAD request.</summary>
        /// <param name="client">http client.</param>
        /// <param name="requestUri">The URI for http request.</param>
        /// <returns>Response message result.</returns>
        public static async Task<HttpResponseMessage> HeadAsync(this HttpClient client, Uri requestUri)
        {
            // ToString yields the unescaped form of the Uri, which is what gets reparsed into the
            // request.
            return await client.DoAsync("HEAD", requestUri.OriginalString);
        }

        /// <summary>Sends a http HEAD request.</summary>
        /// <param name="client">http client.</param>
        /// <param name="requestUri">The URI for http request.</param>
        /// <param name="cancellationToken">The task cancellation token.</param>
        /// <returns>Response message result.</returns>
        public static async Task<HttpResponseMessage> HeadAsync(
            this HttpClient client,
            string requestUri,
            System.Threading.CancellationToken cancellationToken)
        {
            // Content is explicitly null because a HEAD request carries no body.
            return await client.DoAsync(
                methodName: "HEAD",
                requestUri: requestUri,
                content: null,
                cancellationToken: cancellationToken);
        }

        /// <summary>Sends a http HEAD request.</summary>
        /// <param name="client">http client.</param>
        /// <param name="requestUri">The URI for http request.</param>
        /// <param name="cancellationToken">The task cancellation token.</param>
        /// <returns>Response message result.</returns>
        public static async Task<HttpResponseMessage> HeadAsync(
            this HttpClient client,
            Uri requestUri,
            System.Threading.CancellationToken cancellationToken)
        {
            // Same as the string overload, with a null Uri failing before any request is built.
            return await client.DoAsync(methodName: "HEAD", requestUri: requestUri.OriginalString, content: null, cancellationToken: cancellationToken);
        }
    }
}
