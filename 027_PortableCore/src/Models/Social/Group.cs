/*
 * Named set of users that may point to a parent group by id, mapped to JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Portable.Core.Models.Social
{
    public class Group
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("parent_id")]
        public string ParentId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("users")]
        public List<User> Users { get; set; }

        /// <summary>
        /// Shows the group by its Name, giving null when Name is unset.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
