/*
 * Describes a user as JSON: id, nickname, a registration time, a nested profile block, and a block
 * of sign-in data for local, Facebook, VK and corporate logins. Each provider block is null when
 * its JSON object is absent.
 */
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;
using System;

namespace Models.Portable {
    public class User : IEntity {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("nickname")]
        public string Nickname { get; set; }

        [JsonProperty("info")]
        public UserInfo Info { get; set; }

        [JsonProperty("authCapabilites")]
        public AuthCaps AuthCapabilites { get; set; }

        /// <summary>
        /// Not nullable, so a missing registrationDate reads as DateTime.MinValue.
        /// </summary>
        [JsonProperty("registrationDate")]
        public DateTime RegistrationDate { get; set; }

        /// <summary>
        /// Unlike the other stub conversions, this one also creates an empty UserInfo, so reading
        /// Info on a stub does not hit null; ((User)"u1").Info.FullName is a single space.
        /// </summary>
        public static explicit operator User(string id) {
            return new User { Id = id, Info = new UserInfo() };
        }

        public class UserInfo {
            [JsonProperty("email")]
            public string Email { get; set; }

            [JsonProperty("firstName")]
            public string FirstName { get; set; }

            [JsonProperty("lastName")]
            public string LastName { get; set; }

            [JsonProperty("phoneNumber")]
            public string PhoneNumber { get; set; }

            [JsonProperty("address")]
            public string Address { get; set; }

            /// <summary>
            /// JsonIgnore keeps the computed name out of JSON. Null parts format as empty text, so
            /// FirstName "A" with LastName null gives "A ".
            /// </summary>
            [JsonIgnore]
            public string FullName { get { return String.Format("{0} {1}", FirstName, LastName); } }
        }

        public class AuthCaps {
            [JsonProperty("local")]
            public LocalCaps Local { get; set; }
            [JsonProperty("facebook")]
            public FacebookCaps Facebook { get; set; }
            [JsonProperty("vk")]
            public VKCaps VK { get; set; }
            [JsonProperty("corp")]
            public CorpCaps Corp { get; set; }

            public class LocalCaps {
                [JsonProperty("login")]
                public string Login { get; set; }
                [JsonProperty("loginType")]
                public string LoginType { get; set; }
                [JsonProperty("password")]
                public string Password { get; set; }
                [JsonProperty("passwordResetCode")]
                public string PasswordResetCode { get; set; }
                [JsonProperty("activationCode")]
                public string ActivationCode { get; set; }
                /// <summary>
                /// LoginApproved is a string, not a bool, so it holds whatever text the JSON sends.
                /// </summary>
                [JsonProperty("loginApproved")]
                public string LoginApproved { get; set; }
            }

            public class FacebookCaps {
                [JsonProperty("facebookId")]
                public string FacebookId { get; set; }
            }

            public class VKCaps {
                [JsonProperty("vkid")]
                public string VKId { get; set; }
            }

            public class CorpCaps {
                [JsonProperty("login")]
                public string Login { get; set; }
                [JsonProperty("password")]
                public string Password { get; set; }
                [JsonProperty("admin")]
                public string Admin { get; set; }
            }
        }
    }
}
