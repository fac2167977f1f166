/*
 * Wraps an access token's value as the X-Access-Token header for REST requests.
 */
using DalraRex;
using Client.REST;

namespace PelmeMex.Headers
{
    public class AccessTokenHeader : RestHeader {
        public AccessTokenHeader(AccessToken token) {
            Name = "X-Access-Token";
            Value = token.Value;
        }
    }
}
