using System;
using System.Linq;
using Client.ContentServices.Portable.Interfaces;
using Client.Core.Portable.Constants;
using Client.Core.Portable.Helpers;

namespace Client.ContentServices.Portable.Classes
{
	public class LocalHostUriConverter : ILocalHostUriConverter
	{
		const string LocalHost = "localhost";

		public string ConvertToLocalHostUri(string uri)
		{
			if (string.IsNullOrEmpty(uri))
				throw new Exception();

			UriBuilder builder;
			if (uri == Globals.AppScheme || uri == Globals.BundleScheme) {
				// app/ or bundle/
				builder = new UriBuilder {
					Path = string.Format("{0}/", uri)
				};
			} else if (UriHelper.IsServiceBundleFileUri(uri)) {
				builder = new UriBuilder(uri);
				builder.Path = string.Format("/{0}{1}", Globals.AppScheme, builder.Path);
			} else if (UriHelper.IsLocalBundleFileUri(uri)) {
				builder = new UriBuilder(uri);
				builder.Path = string.Format("/{0}{1}", Globals.BundleScheme, builder.Path);
			} else {
				return uri;
			}

			builder.Scheme = "http";
			builder.Host = LocalHost;
			builder.Port = Port;
			return builder.ToString();
		}

		public string ConvertFromLocalHostUri(string uri)
		{
			var builder = new UriBuilder(uri);
			// Only URIs on this host at the configured Port are reversed; Port -1 removes the port
			// from the rebuilt URI.
			if (builder.Host == LocalHost && builder.Port == Port) {
				builder.Port = -1;

				var parts = builder.Path.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
				var first = parts.FirstOrDefault();
				// Two or more segments are needed: the first becomes the scheme and the rest the
				// path, e.g. /s/a/b gives scheme s and path /a/b; the app scheme also gets host
				// catalog.
				if (first != null && parts.Length > 1) {
					var rest = string.Join("/", parts.Skip(1));
					builder.Scheme = first;
					builder.Path = "/" + rest;
					if (first == Globals.AppScheme) {
						builder.Host = "catalog";
						return builder.ToString();
					} else {
						return UriHelper.LocalBundleUri(builder.Path);
					}
				}
			}

			return uri;
		}

		public int Port { get; set; }
	}
}
