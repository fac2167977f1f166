using Newtonsoft.Json;

namespace Portable.Core.Models
{
    /// <summary>
    /// A stored item (licence, signature) known by its identifier.
    /// </summary>
    public class Artifact
    {
        public Artifact(string id)
        {
            Id = id;
        }

        [JsonProperty("id")]
        public string Id { get; private set; }
    }
}
