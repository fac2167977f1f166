/*
 * Fetches a bundle's file list, whole file contents, a byte range of a file, and file info by
 * filling a route template with the caller's arguments and passing the URL to the injected REST
 * service. The only state held is that service, set at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Client.DataProviders.Portable.Interfaces;
using Client.REST.Interfaces;

namespace Client.DataProviders.Portable.Classes.RestApi
{
    public class RestApiBundleFileProvider : IBundleFileProvider
    {
        private IRestService _restApi;

        public RestApiBundleFileProvider(IRestService restApi)
        {
            _restApi = restApi;
        }

        public async Task<IEnumerable<string>> GetFiles(string catalogId, string bundleId)
        {
            return await _restApi.Get<List<string>>(
                _restApi.Url("api/catalog/{catalogId}/bundles/{bundleId}/files", new { catalogId, bundleId })
                );
        }

        public async Task<byte[]> GetFileData(string catalogId, string bundleId, string pathToFile)
        {
            return await _restApi.GetBytes(
                _restApi.Url("api/catalog/{catalogId}/bundles/{bundleId}/file_data/{pathToFile}", new { catalogId, bundleId, pathToFile })
                );
        }

        /// <summary>
        /// Uses the same file_data route as GetFileData, but passes the from and to offsets to
        /// GetBytesPartial and returns a stream rather than a byte array.
        /// </summary>
        public async Task<Stream> GetFileDataPartial(string catalogId, string bundleId, string pathToFile, long from, long to)
        {
            return await _restApi.GetBytesPartial(
                _restApi.Url("api/catalog/{catalogId}/bundles/{bundleId}/file_data/{pathToFile}", new { catalogId, bundleId, pathToFile }),
                from, to
                );
        }

        /// <summary>
        /// Returns file info as raw bytes from the file_info route, leaving any parsing to the
        /// caller.
        /// </summary>
        public async Task<byte[]> GetFileInfo(string catalogId, string bundleId, string pathToFile)
        {
            return await _restApi.GetBytes(
                _restApi.Url("api/catalog/{catalogId}/bundles/{bundleId}/file_info/{pathToFile}", new { catalogId, bundleId, pathToFile })
                );
        }
    }
}
