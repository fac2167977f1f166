/*
 * Asynchronous REST client contract. It maps relative URLs, exposes its HttpClient, and offers
 * typed GET, POST, PUT, PATCH and DELETE calls, whole and ranged byte downloads, and a HEAD call
 * that returns a bool.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Client.REST.Interfaces
{
	public interface IRestService
	{
		string Url(string template, object o);
		string MapUrl(string relativeUrl);

		HttpClient HttpClient { get; }

		Task<byte[]> GetBytes(string relativeUrl);
		Task<System.IO.Stream> GetBytesPartial(string relativeUrl, long from, long to);

		Task<TResponse> Get<TResponse>(string relativeUrl);

		Task<TResponse> Post<TResponse>(string relativeUrl, object request = null);

		Task<TResponse> Put<TResponse>(string relativeUrl, object request);

		Task<TResponse> Patch<TResponse>(string relativeUrl, object request);

		Task Delete(string relativeUrl);

		Task<bool> Head(string url);
	}
}
