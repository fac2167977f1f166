/*
 * Holds the token pair that authentication returns, mapped to JSON by Newtonsoft attributes, and
 * lets a bare string stand in for a token.
 */
using System;
using Newtonsoft.Json;

namespace DalraRex
{
    public class AccessToken
    {
        /// <summary>
        /// Wraps only the raw token, so RefreshToken stays null and RefreshTokenExpirationDate
        /// stays DateTime.MinValue.
        /// </summary>
        public static implicit operator AccessToken(string value)
        {
            return new AccessToken
            {
                Value = value
            };
        }

        [JsonProperty("token")]
        public string Value { get; set; }

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }

        [JsonProperty("refreshTokenExpirationDate")]
        public DateTime RefreshTokenExpirationDate { get; set; }
    }
}
