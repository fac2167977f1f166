/*
 * Stores a user profile with its tokens and client credentials, keyed by account id; ToModel
 * returns a plain Profile without them.
 */
using System;
using Portable.Core.Models;
using DalraRex;
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;

namespace ContentService.Portable.Entities
{
    public class ProfileItem : Profile, IEntity
    {
        public ProfileItem()
        {
        }

        [JsonIgnore]
        public string Id { get { return AccountId; } }

        [JsonProperty("token_refresh_time")]
        public DateTime TokenRefreshMoment { get; set; }

        [JsonProperty("obbetro_token")]
        public AccessToken ObbetroToken { get; set; }

        [JsonProperty("auth_stub")]
        public AuthStub AuthStub { get; set; }

        [JsonProperty("clientSecret")]
        public string ClientSecret { get; set; }

        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        /// <summary>
        /// Copies only the four profile fields; tokens, auth stub, client id and client secret are
        /// left out.
        /// </summary>
        public Profile ToModel()
        {
            return new Profile()
            {
                AccountId = AccountId,
                HasPassword = HasPassword,
                IsValid = IsValid,
                UserName = UserName,
            };
        }

        /// <summary>
        /// Compares only Id, so two items with the same AccountId are equal even when their tokens
        /// differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            var that = obj as ProfileItem;
            return that != null && string.Equals(Id, that.Id);
        }
    }
}
