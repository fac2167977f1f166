/*
 * Classifies a URI by trying two static regexes in turn, the auth-callback pattern first and then
 * the catalog-with-entrance-code pattern, and falls back to an unknown result. Each match becomes
 * a typed result whose UriType tells callers which subclass to cast to.
 */
using System;
using System.Text.RegularExpressions;
using Client.Core.Portable.Helpers;
using Client.Data.Interfaces;

namespace Client.Data.Classes {
    public class UriTranslator : IUriTranslator {
        public UriTranslateResult TranslateUri(string uri) {
            var regexResult = AuthWithEntranceCodeOnlyRegex.Match(uri);

            if (regexResult.Success) {
                var entranceCode = regexResult.Groups["code"].Value;
                // A code counts as valid only when it is non-blank and not the literal "wrong" in
                // any casing; for example, "WRONG" yields a null code and false.
                var successEntraceCode = !String.IsNullOrWhiteSpace(entranceCode) &&
                                         String.Compare(entranceCode, "wrong", StringComparison.OrdinalIgnoreCase) != 0;
                if (!successEntraceCode) {
                    entranceCode = null;
                }
                return new AuthUriTranslateResult(entranceCode, successEntraceCode);
            }

            var catalogRegexResult = CatalogBundleWithEntranceCodeRegex.Match(uri);
            if (catalogRegexResult.Success) {
                var entrance = catalogRegexResult.Groups["entranceCode"].Value;
                // This branch reports success as true without inspecting the captured entrance
                // code.
                return new CatalogWithAuthUriTranslateResult(catalogRegexResult.Groups["catalogId"].Value, entrance, true);
            }

            return new UnknownAuthUriTranslateResult();
        }

        private static readonly Regex AuthWithEntranceCodeOnlyRegex = new Regex(
                RegexHelper.SuccessAuthRegexTemplate, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex CatalogBundleWithEntranceCodeRegex = new Regex(
               RegexHelper.CatalogBundleWithEntranceCode, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }
}
