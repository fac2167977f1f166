/*
 * Turns a catalog link into a usage record. It parses the catalog id and file path out of the URI,
 * finds the latest bundle of that catalog, and fills a ContentUsagePeriod with the client id and
 * that bundle's version. A URI that fails to parse, or a catalog with no bundle, yields null.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Client.AppServices.Portable.Interfaces;
using ContentService.Interfaces;
using Models.Portable;

namespace ContentService.Statistics
{
    internal class ContentUsagePeriodConverter : IContentUsagePeriodConverter
    {

        public ContentUsagePeriodConverter(string clientId, IBundlesRepository bundles)
        {
            _clientId = clientId;
            _bundles = bundles;
        }

        public async Task<ContentUsagePeriod> FromUriAsync(string uri)
        {
            // Catalog ids allow only lowercase letters, digits and hyphens; for example,
            // ".../catalog/abc-1/bundle/docs/a.pdf?x=1" gives cat_id "abc-1" and file_path
            // "docs/a.pdf", stopping at '?'.
            Regex reLinkRules = new Regex(@"^lordarel://catalog/(?<cat_id>[a-z0-9\-]+)/bundle/?(?<file_path>[^\?]+)?(\?([^&]*&?)(target=(?<target>[a-zA-Z]+)))?");

            var matches = reLinkRules.Match(uri.ToString());
            if (
                    !(matches.Success &&
                     matches.Groups["cat_id"].Success &&
                     matches.Groups["file_path"].Success)
                )
            {
                return null;
            }

            string catId = matches.Groups["cat_id"].Value;
            string path = matches.Groups["file_path"].Value;

            var bundleItem = await _bundles.GetLatestOf(catId);
            if (bundleItem == null)
            {
                return null;
            }

            // Begin and end dates are not set here.
            return new ContentUsagePeriod()
            {
                ClientId = _clientId,
                Version = bundleItem.Version.ToString(),
                CatalogId = catId,
                FilePath = path,
            };
        }

        private string _clientId;
        private IBundlesRepository _bundles;
    }
}
