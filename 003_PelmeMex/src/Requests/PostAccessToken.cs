/*
 * JSON request bodies; each property is serialized under the camelCase name set by its
 * JsonProperty attribute, e.g. ClientSecret as clientSecret.
 */
using Client.REST.Interfaces;
using Newtonsoft.Json;

namespace PelmeMex.Requests
{
	public class PostAccessToken : IRequest {
		[JsonProperty("clientId")]
		public string ClientId { get; set; }
		
		[JsonProperty("clientSecret")]
		public string ClientSecret { get; set; }
		
		[JsonProperty("code")]
		public string Code { get; set; }
		
		[JsonProperty("grantType")]
		public string GrantType { get; set; }
		
		[JsonProperty("refreshToken")]
		public string RefreshToken { get; set; }
	}


	/// <summary>
	/// Login and password are sent as plain JSON fields.
	/// </summary>
	public class PostAuthLocal : IRequest {
		[JsonProperty("login")]
		public string Login { get; set; }
		
		[JsonProperty("password")]
		public string Password { get; set; }
	}


	/// <summary>
	/// Wraps a single code string as a JSON object with a code field.
	/// </summary>
	public class PostActivationCode : IRequest {
		[JsonProperty("code")]
		public string Code { get; set; }
	}
}
