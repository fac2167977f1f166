/*
 * Account entity with a nickname and an info block, mapped to the JSON keys "nickname" and "info".
 */
using Newtonsoft.Json;

namespace DalraRex
{
    public class User : ObbetroEntity
    {
        [JsonProperty("nickname")]
        public string Nickname { get; set; }

        [JsonProperty("info")]
        public UserInfo Info { get; set; }
    }
}
