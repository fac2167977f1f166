/*
 * Pairs a password with an authorization type; None is one shared instance with an empty password
 * and type None.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Portable.Core.Enums;

namespace Portable.Core.Models
{
    public class AuthStub
    {
        public static readonly AuthStub None = new AuthStub
        {
            Password = "",
            Type = AuthorizationType.None
        };

        public string Password { get; set; }

        public AuthorizationType Type { get; set; }
    }
}
