/*
 * Models a URI as scheme, host, path and a string-keyed parameter map, and converts it to and from
 * a URI string and a flat dictionary. FromUri parses through System.Uri and splits the query into
 * Parameters, and Uri joins the parts back together. ToDictionary and FromDictionary carry scheme,
 * path and parameters under reserved keys but not Host, so a request rebuilt from a dictionary has
 * a null host.
 */
using Client.Core.Portable.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Client.Core.Portable.Models
{
    public class UriRequest
    {
        /// <summary>
        /// Reserved keys that hold Scheme and Path inside the flat dictionary form.
        /// </summary>
        private const string SchemeKey = "__Scheme";
        private const string PathKey = "__Path";

        public string Scheme { get; set; }
        public string Host { get; set; }
        public string Path { get; set; }

        public string BaseUri => $"{Scheme}://{Host}{Path}";
        public string Query
        {
            get
            {
                if (Parameters != null && Parameters.Any())
                {
                    // Pairs are joined as they stand, with no URL encoding, in the dictionary's
                    // enumeration order: {a:"1", b:"x"} gives "?a=1&b=x".
                    return $"?{string.Join(@"&", Parameters.Select(p => $"{p.Key}={p.Value}"))}";
                }
                return string.Empty;
            }
        }
        public IDictionary<string, string> Parameters { get; private set; }
        public string Uri => $"{BaseUri}{Query}";

        public UriRequest()
        {
            Parameters = new Dictionary<string, string>();
        }

        public override string ToString()
        {
            return Uri;
        }

        public static UriRequest FromUri(string uriString)
        {
            UriRequest request = new UriRequest();
            Uri uri;
            if (System.Uri.TryCreate(uriString, UriKind.RelativeOrAbsolute, out uri))
            {
                request.Scheme = uri.Scheme;
                request.Host = uri.Host;
                request.Path = uri.AbsolutePath;
                // uri.Query keeps its leading "?" and its percent-escaping, so parameter values
                // stay escaped; the fragment is not kept anywhere.
                request.Parameters = ParseQuery(uri.Query);
                return request;
            }
            // Reached when TryCreate rejects the string, which includes a null input.
            throw new InvalidUriRequestException();
        }

        public static UriRequest FromDictionary(IDictionary<string, string> dictionary)
        {
            UriRequest request = new UriRequest();
            // Both reserved keys must be present, though either value may be null; the request's
            // Host is left unset.
            if (!dictionary.ContainsKey(SchemeKey))
            {
                throw new InvalidUriRequestException("Scheme not found in dictionary.");
            }
            if (!dictionary.ContainsKey(PathKey))
            {
                throw new InvalidUriRequestException("Path not found in dictionary.");
            }
            foreach (KeyValuePair<string, string> p in dictionary)
            {
                switch (p.Key)
                {
                    case SchemeKey:
                        request.Scheme = p.Value;
                        break;
                    case PathKey:
                        request.Path = p.Value;
                        break;
                    default:
                        // Any key other than the two reserved ones becomes a query parameter.
                        request.Parameters.Add(p.Key, p.Value);
                        break;
                }
            }
            return request;
        }

        public IDictionary<string, string> ToDictionary()
        {
            // The reserved keys go in first, so a parameter named "__Scheme" or "__Path" makes the
            // later Add throw ArgumentException.
            Dictionary<string, string> dictionary = new Dictionary<string, string>
            {
                {
                    SchemeKey,
                    Scheme
                },
                {
                    PathKey,
                    Path
                }
            };
            foreach (KeyValuePair<string, string> param in Parameters)
            {
                dictionary.Add(param.Key, param.Value);
            }
            return dictionary;
        }

        private static IDictionary<string, string> ParseQuery(string query)
        {
            // A null or empty query yields an empty, writable map rather than null.
            if (string.IsNullOrEmpty(query))
            {
                return new Dictionary<string, string>();
            }
            // Only one leading "?" is removed; empty segments such as the one in "a=1&&b=2" are
            // dropped by the filter, while "=x" survives with an empty key.
            if (query.StartsWith("?"))
            {
                query = query.Substring(startIndex: 1);
            }
            // Only the first "=" separates key from value ("a=b=c" gives a→"b=c"), "a" alone gives a→"", and a
            // repeated key throws ArgumentException from ToDictionary.
            return query.Split(new char[] { '&' }).Select(s => s.Split(new char[] { '=' }, 2)).Where(s => s.Any(sp => !string.IsNullOrEmpty(sp))).ToDictionary(s => s[0], s => s.Length > 1 ? s[1] : string.Empty);
        }
    }
}
