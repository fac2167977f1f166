/*
 * Turns a bundle URI string into an Epub, AggZip or Agg request by matching three patterns, and
 * rebuilds a normalized URI from the captured parts through the Uri property. TryParse returns
 * false and leaves Type as None when nothing matches; Parse throws instead. Local file-scheme URIs
 * are rewritten into the zip-bundle form and parsed again.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Client.BundleServices.Portable.Enums;
using Client.Core.Portable.Constants;
using Client.Core.Portable.Exceptions;
using Client.Core.Portable.Helpers;
using Portable.Localization;

namespace Client.BundleServices.Portable.Classes
{
    public class BundleRequest
    {
        public BundleType Type
        {
            get;
            set;
        }

        public string UriScheme
        {
            get;
            set;
        }

        public string Id => BaseUri;

        public string BaseUri
        {
            get; set;
        }

        public string CatalogId
        {
            get;
            set;
        }

        public string Path
        {
            get;
            set;
        }

        public string FilePath
        {
            get;
            set;
        }

        public string Query
        {
            get;
            set;
        }

        /// <summary>
        /// Epub reuses the zip-bundle builder, so Epub and AggZip requests with equal Path and
        /// FilePath give the same URI; other types yield null, and Query is appended as stored,
        /// with its leading '?' when it came from Uri.Query.
        /// </summary>
        public string Uri
        {
            get
            {
                string uri;

                switch (Type)
                {
                    case BundleType.AggZip:
                    case BundleType.Epub:
                        uri = UriHelper.AggZipBundleUri(Path, FilePath);
                        break;
                    case BundleType.Agg:
                        uri = UriHelper.AggBundleUri(CatalogId, FilePath);
                        break;
                    default:
                        return null;
                }

                return uri + Query;
            }
        }

        public static BundleRequest Parse(string uri)
        {
            BundleRequest bundleRequest;

            // The boolean result is ignored; the Type check below decides, since a failed match
            // leaves Type at None.
            TryParse(uri, out bundleRequest);

            if (bundleRequest.Type == BundleType.None)
            {
                throw new InvalidUriException(ErrorCodes.InvalidUriForBundleRequest);
            }

            return bundleRequest;
        }

        public static bool TryParse(string uriString, out BundleRequest bundleRequest)
        {
            bundleRequest = new BundleRequest();

            // Only the query comes from System.Uri; a string it rejects, such as a relative path,
            // is still matched below with Query left null.
            try
            {
                var uri = new Uri(uriString);
                bundleRequest.Query = uri.Query;
            }
            catch (Exception)
            {
            }

            // The generic match is the first supported extension whose pattern succeeds, or null
            // when none does, hence the null-conditional check below.
            var localBundleFileMatch = Globals.SupportedBundleExtensions.Select(ext => Regex.Match(uriString, RegexHelper.GetLocalBundleFileRegex(ext))).FirstOrDefault(m => m.Success);
            var localEpubFileMatch = Regex.Match(uriString, RegexHelper.GetLocalBundleFileRegex(".epub"));
            var serviceBundleMatch = Regex.Match(uriString, Regexs.ServiceBundleFileRegex);

            // Epub as Local Bundle
            if (localEpubFileMatch.Success)
            {
                // Checked before the generic local match, so a string the epub pattern accepts is
                // typed Epub even if it also fits a supported extension.
                bundleRequest.Type = BundleType.Epub;
                bundleRequest.UriScheme = localEpubFileMatch.Groups["uriScheme"].Value;
                bundleRequest.Path = localEpubFileMatch.Groups["path"].Value;
                // Only %20 is turned into a space; other percent escapes stay in FilePath.
                bundleRequest.FilePath = localEpubFileMatch.Groups["filePath"].Value.Replace("%20", " ");

                if (bundleRequest.UriScheme == "file")
                {
                    // The recursive call replaces bundleRequest with a fresh object parsed from
                    // the rebuilt URI, so every field, Query included, comes from that pass.
                    uriString = UriHelper.AggZipBundleUri(bundleRequest.Path, bundleRequest.FilePath);
                    return TryParse(uriString, out bundleRequest);
                }

                bundleRequest.BaseUri = localEpubFileMatch.Groups["baseUri"].Value;

                return true;
            }

            // LocalBundleFile
            if (localBundleFileMatch?.Success == true)
            {
                bundleRequest.Type = BundleType.AggZip;
                bundleRequest.UriScheme = localBundleFileMatch.Groups["uriScheme"].Value;
                bundleRequest.Path = localBundleFileMatch.Groups["path"].Value;
                bundleRequest.FilePath = localBundleFileMatch.Groups["filePath"].Value.Replace("%20", " ");

                if (bundleRequest.UriScheme == "file")
                {
                    uriString = UriHelper.AggZipBundleUri(bundleRequest.Path, bundleRequest.FilePath);
                    return TryParse(uriString, out bundleRequest);
                }

                bundleRequest.BaseUri = localBundleFileMatch.Groups["baseUri"].Value;

                return true;
            }

            // ServiceBundleFile
            if (serviceBundleMatch.Success)
            {
                bundleRequest.Type = BundleType.Agg;
                // The scheme comes from the app constant, not from the match.
                bundleRequest.UriScheme = Globals.AppScheme;
                bundleRequest.BaseUri = serviceBundleMatch.Groups["baseUri"].Value;
                bundleRequest.CatalogId = serviceBundleMatch.Groups["catalogId"].Value;
                bundleRequest.FilePath = serviceBundleMatch.Groups["filePath"].Value.Replace("%20", " ");

                return true;
            }

            return false;
        }
    }
}
