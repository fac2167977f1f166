/*
 * Central table of service URLs: each method picks one of several base roots, appends a path and
 * an optional id, extend or filter terms, and returns the string. The root properties build a
 * fresh RouteBuilder on every access, so chaining on one route never leaks into another. Roots
 * come from appSettings keys with hard-coded fallbacks, read again on each access.
 */
using System;
using System.Collections.Generic;
using PelmeMex.Helpers;
using Newtonsoft.Json;
using PelmeMex.Requests;

namespace PelmeMex
{
	public class ObbetroApiRouting {
		/// <summary>
		/// OAuthRoot and IdRoot read the same IdRoot setting and default, so both always resolve to
		/// the same base.
		/// </summary>
		RouteBuilder DistributionRoot 	=> new RouteBuilder(Root("DistributionRoot", "http://ds.content.example/api"));
		RouteBuilder OAuthRoot 			=> new RouteBuilder(Root("IdRoot", "http://id.content.example"));
		RouteBuilder IdRoot 			=> new RouteBuilder(Root("IdRoot", "http://id.content.example"));
		RouteBuilder StorageRoot 		=> new RouteBuilder(Root("StorageRoot", "http://storage.content.example/api"));
		RouteBuilder StatRoot		 	=> new RouteBuilder(Root("StatRoot", "http://stats.content.example/api"));
		RouteBuilder SocialRoot         => new RouteBuilder(Root("SocialRoot", "http://social.content.example/api"));

		/// <summary>
		/// The cloud roots are settings of the program's config file (appSettings), these values the defaults.
		/// </summary>
		static string Root(string name, string defaultValue) => System.Configuration.ConfigurationManager.AppSettings[name] ?? defaultValue;

		public string Catalog() => DistributionRoot.RouteTo("catalog");
		/// <summary>
		/// Adds the id as a path segment, giving base/catalog/{id}.
		/// </summary>
		public string Catalog(string id) => DistributionRoot.RouteTo("catalog").OnlyThat(id);

		public string AuthLocal() => IdRoot.RouteTo("api/auth/local");

		public string OAuthCode() => IdRoot.RouteTo("api/oauth/code");
		public string OAuthToken() => IdRoot.RouteTo("api/oauth/token");
		public string Accounts() => IdRoot.RouteTo("api/users/me/accounts");
		public string UsersMe() => IdRoot.RouteTo("api/users/me");
        public string SignedUserInfo() => IdRoot.RouteTo("api/users/me/signed");

		public string Leases() => DistributionRoot
			.RouteTo("leases")
            .Extend("catalog", "keys");

        public string Lease(string id) => DistributionRoot
            .RouteTo("leases")
            .OnlyThat(id)
            .Extend("catalog", "keys");

        public string ClientLeases() => DistributionRoot
            .RouteTo("client/leases")
            .Extend("catalog", "keys");

        public string ClientLease(string keyId) => DistributionRoot
            .RouteTo("client/leases")
            .OnlyThat(keyId)
            .Extend("catalog", "keys");

        public string ClientKeys() => DistributionRoot.RouteTo("client/keys");
        /// <summary>
        /// Puts the id in through the format string rather than OnlyThat; the resulting path shape
        /// base/client/keys/{id} is the same.
        /// </summary>
        internal string ClientKey(string keyId) => DistributionRoot.RouteTo("client/keys/{0}", keyId);

		public string Bind(string leaseId) 	=> DistributionRoot .RouteTo("client/leases/{0}/bind", leaseId);
		public string Unbind(string leaseId) => DistributionRoot .RouteTo("client/leases/{0}/unbind", leaseId);
		
		public string License(string leaseId) => DistributionRoot .RouteTo("client/leases/{0}/license", leaseId);

		public string Bundles() => DistributionRoot .RouteTo("bundles");

		public string CatalogBundles(string catalogId) => DistributionRoot.RouteTo("public/catalog/{0}/bundles", catalogId);

		public string StorageInfo(string resourceId) => StorageRoot.RouteTo("files/{0}", resourceId);

		public string StorageData(string resourceId) => StorageRoot.RouteTo("files/{0}/shared/data", resourceId);

		public string Signature(string catalogId, string bundleId) => DistributionRoot.RouteTo("public/catalog/{0}/bundles/{1}/signature", catalogId, bundleId);
        internal string StorageTorrent(string resourceId) => StorageRoot.RouteTo("files/{0}/shared/torrent", resourceId);

		/// <summary>
		/// Builds the OAuth entry URL with the request serialized to JSON in data, the bool written
		/// by string.Format as True or False, and &amp;provider= appended only when provider is
		/// non-empty. Values go in as format arguments, so braces in the JSON are not parsed as
		/// placeholders.
		/// </summary>
		public string OAuth(string entrance, PostAuthCodeRequest authCodeRequest, bool logout, string provider) {
			string json = JsonConvert.SerializeObject(authCodeRequest);
			return OAuthRoot.RouteTo("oauth?redirectUrl={0}&logout={1}&data={2}{3}", entrance, logout, json, string.IsNullOrEmpty(provider) ? string.Empty : string.Format("&provider={0}", provider));
		}

		internal string ActivationPackageCodes() => DistributionRoot.RouteTo("packagecodes/activate");
		
		/// <summary>
		/// The array is passed straight as the params argument, the same as passing appId alone.
		/// </summary>
		internal string ApplicationVersions(string appId) => IdRoot.RouteTo("api/public/applications/{0}/versions", new object[]{appId});

        internal string UsageCatalogBatch() => StatRoot.RouteTo("usage/catalog/batch");

        internal string UsageVendor() => StatRoot.RouteTo("public/usage/vendor");

        public string Channels() => SocialRoot.RouteTo("channels");
        /// <summary>
        /// Each argument is optional and a null one adds no filter. Values are JSON-serialized so
        /// strings and dates arrive quoted, e.g. channel id c1 becomes channel("c1",equals).
        /// </summary>
        public string ChannelMessages(string channelId, DateTime? updateAtMin) {
            var route = SocialRoot.RouteTo("channelMessages");

            if (channelId != null)
                route.Filter(new RouteBuilder.FilterValue("channel", string.Format("{0}", JsonConvert.SerializeObject(channelId)), RouteBuilder.FilterValue.FilterOperator.Equals));


            // Asks only for messages with updatedAt greater than the given time; the DateTime is
            // written in Newtonsoft's default ISO 8601 form.
            if (updateAtMin != null)
                route.Filter(new RouteBuilder.FilterValue("updatedAt", string.Format("{0}", JsonConvert.SerializeObject(updateAtMin.Value)), RouteBuilder.FilterValue.FilterOperator.Greater));

            // Filter mutated route in place, so returning it gives the filtered URL through the
            // implicit string conversion.
            return route;
        }
        public string ChannelMessagesBulk() => SocialRoot.RouteTo("channelMessages/bulk");
        /// <summary>
        /// Takes ready-made extend and filter expressions and joins the present ones with &amp;;
        /// with both empty the URL ends in a bare ?.
        /// </summary>
        public string ChannelMessages(string extend, string filter) {
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(extend))
            {
                list.Add(string.Format("extend={0}", extend));
            }
            if (!string.IsNullOrEmpty(filter))
            {
                list.Add(string.Format("filter={0}", filter));
            }

            string query = string.Join("&", list);
            return SocialRoot.RouteTo("channelMessages?{0}", query);
        }

    }
}
