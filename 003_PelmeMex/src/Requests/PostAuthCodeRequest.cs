/*
 * Builds the auth-code request body: a client id plus per-service scope lists for distribution,
 * id, storage and social. The constructor creates Credentials with four empty lists, so the scope
 * methods can Clear and Add at once. It serializes as clientId plus a credentials object holding
 * distribution, id, storage and social arrays.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Client.REST.Interfaces;

namespace PelmeMex.Requests
{
	public class PostAuthCodeRequest : IRequest {

		[JsonProperty("clientId")]
        public string ClientId {get;set;}

        [JsonProperty("credentials")]
        public PostAuthCodeCredentials Credentials { get; private set; }

		public PostAuthCodeRequest() {
            Credentials = new PostAuthCodeCredentials();
		}

        public class PostAuthCodeCredentials
        {
            [JsonProperty("distribution")]
            public List<string> DistributionScopes { get { return _distributionScopes; } set {
                    _distributionScopes = value;
            } }
            [JsonProperty("id")]
            public List<string> IdScopes { get { return _idScopes; } set {
                    _idScopes = value;
            } }
            [JsonProperty("storage")]
            public List<string> StorageScopes { get { return _storageScopes; } set {
                    _storageScopes = value;
            } }
            [JsonProperty("social")]
            public List<string> SocialScopes { get; set; }

        	public PostAuthCodeCredentials() {
                DistributionScopes = new List<string>();
                IdScopes = new List<string>();
                StorageScopes = new List<string>();
                SocialScopes = new List<string>();
        	}

            List<string> _distributionScopes;
            List<string> _idScopes;
            List<string> _storageScopes;
        }

        /// <summary>
        /// Replaces rather than appends: DistributionScope("a") then DistributionScope("b","c")
        /// leaves [b, c], and calling with no arguments empties the list. The other three scope
        /// methods work the same way.
        /// </summary>
        public void DistributionScope(params string[] scopes) {
            Credentials.DistributionScopes.Clear();
            foreach (var scope in scopes) {
                Credentials.DistributionScopes.Add(scope);
            }
        }
        public void IdScope(params string[] scopes)
        {
            Credentials.IdScopes.Clear();
            foreach (var scope in scopes)
            {
                Credentials.IdScopes.Add(scope);
            }
        }
        public void StorageScope(params string[] scopes)
        {
            Credentials.StorageScopes.Clear();
            foreach (var scope in scopes)
            {
                Credentials.StorageScopes.Add(scope);
            }
        }
        public void SocialScope(params string[] scopes) {
            Credentials.SocialScopes.Clear();
            foreach (var scope in scopes) {
                Credentials.SocialScopes.Add(scope);
            }
        }
	}
}
