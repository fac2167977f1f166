namespace ContentService.Interfaces
{
	using System.Threading.Tasks;
	using ContentService.Portable.Entities;
	using global::Portable.Core.Models;

	/// <summary>
	/// Stores proxy, download and cache server settings, and raises a separate event when each one
	/// changes.
	/// </summary>
	public interface IServiceConfigurationRepository
	{
		/// <summary>
		///  Event raised when proxy configuration changed
		/// </summary>
		event System.EventHandler<ProxyChangedEventArgs> OnProxyChanged;

		/// <summary>
		///  Event raised when download config changed
		/// </summary>
		event System.EventHandler OnDownloadConfigChanged;

		/// <summary>
		///  Event raised when cache server config changed
		/// </summary>
		event System.EventHandler OnCacheServerChanged;

		/// <summary>
		/// Get proxy configuration
		/// </summary>
		/// <returns></returns>
		Task<ProxyConfig> GetProxy();
		/// <summary>
		/// Set proxy configuration
		/// </summary>
		/// <param name="config"></param>
		/// <returns></returns>
		Task SetProxy(ProxyConfig config);

		/// <summary>
		/// Get download configuration
		/// </summary>
		/// <returns></returns>
		Task<DownloadConfig> GetDownloadConfig();

		/// <summary>
		/// Set download configuration
		/// </summary>
		/// <param name="method"></param>
		/// <returns></returns>
		Task SetDownloadConfig(DownloadConfig method);

		/// <summary>
		/// Get cache server global settings 
		/// </summary>
		/// <returns></returns>
		Task<CacheServerConfig> GetCacheServer();

		/// <summary>
		/// Set cache server global settings 
		/// </summary>
		/// <param name="cacheServer"></param>
		/// <returns></returns>
		Task SetCacheServer(CacheServerConfig cacheServer);
	}
}
