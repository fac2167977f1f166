/*
 * Pairs an access token with its account; since there are no JsonProperty names, Newtonsoft uses
 * Token and Account.
 */
using Newtonsoft.Json;

namespace DalraRex
{
    public class AuthData
    {
        public AccessToken Token { get; set; }
        public Account Account { get; set; }
    }
}
