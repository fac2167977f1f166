using Newtonsoft.Json;

namespace Models.Portable.Geometry
{
    /// <summary>
    /// A rectangle in page coordinates; a value type, so equal coordinates compare equal.
    /// </summary>
    public struct RectangleF
    {
        [JsonProperty("x")]
        public float X { get; set; }

        [JsonProperty("y")]
        public float Y { get; set; }

        [JsonProperty("width")]
        public float Width { get; set; }

        [JsonProperty("height")]
        public float Height { get; set; }
    }

    public struct SizeF
    {
        [JsonProperty("width")]
        public float Width { get; set; }

        [JsonProperty("height")]
        public float Height { get; set; }
    }
}
