/*
 * Builds, classifies and rewrites URI strings for the app's own scheme, bundle locations, local
 * files and web addresses, mostly by prefix tests and regular expressions instead of full parsing.
 * The static URI fields are composed during type initialization from Template and the constant
 * paths and schemes. CreateUri uses reflection to turn objects into path substitutions and an
 * escaped query string. EncodedUri, MakeUriShort and EncodeUri parse with UriBuilder or Uri, catch
 * any failure and return their input unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using DalraRex;

namespace Client.Core.Portable.Helpers
{
    public static class UriHelper
    {
        internal static string Template = "{0}:/{1}";

        public static string FeedUri = string.Format(Template, AppScheme, FeedPath);

        public static string CollectionUri = string.Format(Template, AppScheme, CollectionPath);

        public static string LocalFileStorageUri = string.Format(Template, AppScheme, LocalFileStoragePath);

        public static string LoginUri = string.Format(Template, AppScheme, LoginPath);

        public static string SettingsUri = string.Format(Template, AppScheme, SettingsPath);

        public static string MarketUri = "http://store.example/catalog/";

        public static string SiteUri = "http://store.example";

        public static string EntranceUri = string.Format(Template, AppScheme, EntrancePath);

        public static string ContentItemBaseUri = string.Format(Template, AppScheme, ContentItemPath);

        public static string DataScheme = "data";

        /// <summary>
        /// Constants are compile-time values, so the static fields above can use them even though
        /// they are declared later.
        /// </summary>
        public const string CollectionPath = "/collection";

        public const string LocalFileStoragePath = "/files";

        public const string SettingsPath = "/settings";

        public const string ContentItemPath = "/catalog";

        public const string LoginPath = "/login";

        public const string FeedPath = "/feed";

        public const string EntrancePath = "/entrance";

        /// <summary>
        /// {0} is substituted as given, so a query should be escaped first, for example with
        /// EncodeString.
        /// </summary>
        public const string GoogleQueryTemplate = "https://www.google.com/search?q={0}";

        public const string SputnikQueryTemplate = "http://www.sputnik.ru/search?q={0}";

        public const string YandexQueryTemplate = "http://www.yandex.ru/search/?text={0}";

        /// <summary>
        /// Any string ending with this extension counts as a bundle in IsBundleUri.
        /// </summary>
        public const string LocalBundleExtension = ".pelteno";

        public const string BlankUri = "about:blank";

        public const string EFUri = "http://corporate.englishtown.com/enrollment/LLS/memberregistration?div=PELTENO&lng=en";

        public const string AppScheme = "lordarel";

        public const string BundleScheme = "aggbundle";

        public const string FileScheme = "file";

        public const string HttpScheme = "http";

        public const string HttpsScheme = "https";

        public const string FtpScheme = "ftp";

        public static string FileUri(string path)
        {
            string anchor = null;
            if (!path.StartsWith("/"))
            {
                anchor = "/";
            }
            return EncodedUri(string.Format("file://{0}{1}", anchor, path));
        }

        public static string RemoveQuery(string uri)
        {
            var uriWithoutAnchor = uri;
            Regex anchorRegex = new Regex("(?<url>^\\w+://(/)?([^#^\\?]*))([#\\?].*)?");
            var match = anchorRegex.Match(uriWithoutAnchor);
            return match.Success ? match.Groups["url"].Value : uri;
        }

        public static string BundleUriForService(string catalogId)
        {
            return string.Format("{0}://catalog/{1}/bundle", AppScheme, catalogId);
        }

        /// <summary>
        /// Path.Combine joins with the platform directory separator and returns filePath alone when
        /// it is rooted, whereas AggBundleUri always joins with '/'.
        /// </summary>
        public static string BundleUriForService(string catalogId, string filePath)
        {
            return Path.Combine(BundleUriForService(catalogId), filePath);
        }

        public static string AggBundleUri(string catalogId, string filePath)
        {
            return string.Format("{0}/{1}", BundleUriForService(catalogId), filePath);
        }

        public static string AggZipBundleUri(string path, string filePath)
        {
            return string.Format("{0}/{1}", BundleUriForLocal(path), filePath);
        }

        public static string BundleUriForLocal(string path)
        {
            return string.Format("{0}://{1}", BundleScheme, path);
        }

        public static string BundleUriForLocal(string path, string filePath)
        {
            return Path.Combine(BundleUriForLocal(path), filePath);
        }

        /// <summary>
        /// True for app-scheme strings ending in "bundle", which covers service bundle URIs, and
        /// for any string ending in ".pelteno". Both are plain case-sensitive string matches.
        /// </summary>
        public static bool IsBundleUri(string uri)
        {
            return (uri.StartsWith(AppScheme) && uri.EndsWith("bundle")) || uri.EndsWith(LocalBundleExtension);
        }

        /// <summary>
        /// Returns false for "about:blank" and for strings beginning with any listed absolute
        /// scheme; everything else counts as relative. isRoot is true unless the string starts with
        /// "..". "/a.html" and "./a.html" give uriWithoutRoot "a.html", "a.html" stays as it is,
        /// and "../a.html" gives isRoot false with the string unchanged.
        /// </summary>
        public static bool IsRelativeUri(string uri, out bool isRoot, out string uriWithoutRoot)
        {
            isRoot = false;
            uriWithoutRoot = uri;
            if (uri == BlankUri)
            {
                return false;
            }
            // This prefix list is repeated in IsValidScheme, so the two lists must be changed
            // together.
            if (new[] { "lordarel://", UriHelper.DataScheme + "://", "aggbundle://", "file://", "http://", "https://", "ftp://" }.Any(uri.StartsWith))
            {
                return false;
            }


            if (!uri.StartsWith(".."))
            {
                if (uri.StartsWith("/"))
                {
                    uriWithoutRoot = uri.Substring(1);
                }
                else if (uri.StartsWith("./"))
                {
                    uriWithoutRoot = uri.Substring(2);
                }

                isRoot = true;
            }
            return true;
        }

        public static bool IsSiteUri(string uri)
        {
            return uri.StartsWith(SiteUri);
        }

        public static bool IsDataUri(string uri)
        {
            return uri.StartsWith(DataScheme);
        }

        /// <summary>
        /// Valid means any scheme prefix test, the bundle-name test or one of the RegexHelper
        /// bundle-file patterns matches.
        /// </summary>
        public static bool IsValidUri(string uri)
        {
            return IsNetUri(uri) || IsFileUri(uri) || IsBundleUri(uri) || IsBundleFileUri(uri);
        }

        public static bool IsNetUri(string uri)
        {
            return uri.StartsWith(FtpScheme) || IsHttpUri(uri);
        }

        public static bool IsExternalUri(string uri)
        {
            return IsNetUri(uri) || IsFileUri(uri);
        }

        /// <summary>
        /// Any string starting with "http" passes the first test, "https" included.
        /// </summary>
        public static bool IsHttpUri(string uri)
        {
            return uri.StartsWith(HttpScheme) || uri.StartsWith(HttpsScheme);
        }

        public static bool IsFileUri(string uri)
        {
            return uri.StartsWith(FileScheme);
        }

        public static string ServiceBundleUri(string contentItemId)
        {
            return string.Format("{0}://catalog/{1}/bundle", AppScheme, contentItemId);
        }

        public static string LocalUri(string path)
        {
            return string.Format("{0}://{1}", FileScheme, path);
        }

        public static string LocalBundleUri(string path)
        {
            return string.Format("{0}://{1}", BundleScheme, path);
        }

        /// <summary>
        /// Defers to the local and service bundle-file patterns defined in RegexHelper.
        /// </summary>
        public static bool IsBundleFileUri(string uri)
        {
            return IsLocalBundleFileUri(uri) || IsServiceBundleFileUri(uri);
        }

        public static bool IsLocalBundleFileUri(string uri)
        {
            return Regex.IsMatch(uri, RegexHelper.LocalBundleFileRegex);
        }

        public static bool IsServiceBundleFileUri(string uri)
        {
            return Regex.IsMatch(uri, RegexHelper.ServiceBundleFileRegex);
        }

        public static bool IsLoginUri(string uri)
        {
            return uri.StartsWith(LoginUri);
        }

        /// <summary>
        /// Passes the string through UriBuilder and Uri.ToString for normalization, then strips any
        /// fragment with RemoveAnchor. If UriBuilder rejects the string, the catch keeps the input
        /// as it was passed.
        /// </summary>
        public static string EncodedUri(string uri)
        {
            var byteArray = Encoding.UTF8.GetBytes(uri);

            try
            {
                uri = RemoveAnchor(new UriBuilder(Encoding.UTF8.GetString(byteArray, 0, byteArray.Length)).Uri.ToString());
            }
            catch
            {
                // ignored
            }
            return uri;
        }

        /// <summary>
        /// Accepts "about:blank" and any string beginning with one of the listed prefixes, each
        /// including "://".
        /// </summary>
        public static bool IsValidScheme(string uri)
        {
            if (uri == BlankUri)
            {
                return true;
            }
            if (new[] { "lordarel://", UriHelper.DataScheme + "://", "aggbundle://", "file://", "http://", "https://", "ftp://" }.Any(uri.StartsWith))
            {
                return true;
            }

            return false;
        }

        public static string RemoveAnchor(string uri)
        {
            var uriWithoutAnchor = uri;
            Regex anchorRegex = new Regex("(?<url>^\\w+://(/)?([^#]*))([#].*)?");
            var match = anchorRegex.Match(uriWithoutAnchor);
            if (match.Success)
            {
                uri = match.Groups["url"].Value;
            }
            return uri;
        }

        public static string MakeUriShort(string uri)
        {
            try
            {
                return StartsWithSchemes(uri, AppScheme, BundleScheme, FileScheme)
                    ? uri
                    : new Uri(uri).GetComponents(UriComponents.Host, UriFormat.UriEscaped);
            }
            catch (Exception)
            {
                return uri;
            }

        }

        /// <summary>
        /// Returns the pattern's "domain" group, or an empty string when nothing matches, because a
        /// failed group's Value is empty.
        /// </summary>
        public static string GetDomain(string uri)
        {
            var match = Regex.Match(uri, RegexHelper.DomainRegex);
            return match.Groups["domain"].Value;
        }

        /// <summary>
        /// The scheme is inserted into RegexHelper.SchemeRegex as raw pattern text, so any regex
        /// metacharacters in it act as pattern syntax.
        /// </summary>
        public static bool StartsWithScheme(string uri, string scheme)
        {
            return Regex.IsMatch(uri, string.Format(RegexHelper.SchemeRegex, scheme));
        }

        /// <summary>
        /// True if any given scheme matches; an empty list gives false.
        /// </summary>
        public static bool StartsWithSchemes(string uri, params string[] schemes)
        {
            return schemes.Any(s => StartsWithScheme(uri, s));
        }

        /// <summary>
        /// Maps each property name of o to its value's ToString, keeping null for null values: new
        /// { id = 7, q = (string)null } gives id "7" and q null.
        /// </summary>
        private static Dictionary<string, string> ToDictionary(object o)
        {
            return o.GetType()
                 .GetRuntimeProperties()
                 .ToDictionary(p => p.Name, p =>
                 {
                     var value = p.GetValue(o, null);
                     return value == null ? null : value.ToString();
                 });
        }

        /// <summary>
        /// Escapes keys and non-null values with EncodeString and joins "key=value" pairs with
        /// '&amp;'; a null value leaves just "key=". For example, q "a b" and page "2" give
        /// "q=a%20b&amp;page=2", and an empty dictionary gives an empty string.
        /// </summary>
        private static string ToQueryString(IDictionary<string, string> parametersDictionary)
        {
            return string.Join("&", parametersDictionary.Select(a => string.Format("{0}={1}", EncodeString(a.Key), a.Value != null ? EncodeString(a.Value) : null)));
        }

        /// <summary>
        /// Fills "{Name}" placeholders in template from oUrl's properties, then appends oQuery as
        /// an escaped query string. ("catalog/{id}/items", new { id = 7 }, new { q = "a b" }) gives
        /// "catalog/7/items?q=a%20b". Path values go in unescaped, placeholder matching is
        /// case-sensitive, and placeholders with no matching property stay in the result.
        /// </summary>
        public static string CreateUri(string template, object oUrl = null, object oQuery = null)
        {
            var uri = template;
            if (oUrl != null)
            {
                // Every oUrl property must be non-null, because ToString is called on each value;
                // each Replace works on the running result, starting from template.
                uri = ToDictionary(oUrl).Aggregate(template, (string current, KeyValuePair<string, string> parameter) => current.Replace(string.Format("{{{0}}}", parameter.Key), parameter.Value.ToString()));
            }

            if (oQuery != null)
            {
                var dic = ToDictionary(oQuery);
                var queryString = ToQueryString(dic);
                // An object with no properties gives an empty query, and then no '?' is added.
                if (!string.IsNullOrEmpty(queryString))
                {
                    uri = string.Format("{0}?{1}", uri, queryString);
                }
            }
            return uri;
        }

        /// <summary>
        /// Path.Combine joins with the platform separator, and a rooted result from CreateUri
        /// replaces baseUri entirely.
        /// </summary>
        public static string CreateUriWithBase(string baseUri, string template, object oUrl = null, object oQuery = null)
        {
            string uri = CreateUri(template, oUrl, oQuery);
            return Path.Combine(baseUri, uri);
        }

        /// <summary>
        /// Unescaping runs before '+' becomes a space, so an escaped plus also turns into a space:
        /// "a%2Bb+c" gives "a b c".
        /// </summary>
        public static string DecodeUri(string uri)
        {
            return Uri.UnescapeDataString(uri).Replace('+', ' ');
        }

        /// <summary>
        /// Null or empty input, and any string Uri cannot parse as absolute, is returned unchanged;
        /// a parsed URI is rebuilt in escaped form from the listed components.
        /// </summary>
        public static string EncodeUri(string uriString)
        {
            try
            {
                if (!string.IsNullOrEmpty(uriString))
                {
                    var uri = new Uri(uriString);
                    return uri.GetComponents(UriComponents.Scheme | UriComponents.UserInfo | UriComponents.Host | UriComponents.Path | UriComponents.Query | UriComponents.Fragment, UriFormat.UriEscaped);
                }

                return uriString;
            }
            catch
            {
                return uriString;
            }
        }

        /// <summary>
        /// Null and empty strings pass through, since Uri.EscapeDataString throws on null; other
        /// strings are percent-escaped, so "a b&amp;c" gives "a%20b%26c".
        /// </summary>
        public static string EncodeString(string str)
        {
            return !string.IsNullOrEmpty(str) ? Uri.EscapeDataString(str) : str;
        }
    }
}
