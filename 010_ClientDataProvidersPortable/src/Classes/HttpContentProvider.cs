/*
 * Fetches content for a UriRequest over HTTP, either returning the media type from the response
 * headers or a stream of the response body, with both calls sharing one HttpClient created with
 * the provider.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Client.Core.Portable.Interfaces;
using Client.Core.Portable.Models;
using Client.DataProviders.Portable.Interfaces;

namespace Client.DataProviders.Portable.Classes
{
	public class HttpContentProvider : IHttpContentProvider
    {
		private readonly HttpClient _httpClient;

        public HttpContentProvider()
		{
			_httpClient = new HttpClient();
		}

		public async Task<string> GetMimeType(UriRequest request)
		{
			// A full GET is sent, and only the Content-Type header of its response is used.
			var response = await _httpClient.GetAsync(request.Uri);
#pragma warning disable XAMDIAG1010 // ContentType.MediaType can return NULL
			return response.Content.Headers.ContentType.MediaType;
#pragma warning restore XAMDIAG1010
		}

		public Task<Stream> ReadContent(UriRequest request)
		{
			return _httpClient.GetStreamAsync(request.Uri);
		}
	}
}
