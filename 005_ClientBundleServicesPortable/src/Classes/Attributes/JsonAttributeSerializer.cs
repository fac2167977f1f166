/*
 * Serializes attributes as indented, type-tagged JSON encoded in UTF-8, and parses such bytes back
 * through JsonAttributeDictionary, whose Import and Export do the type mapping.
 */
using System.Text;
using Client.BundleServices.Portable.Interfaces;
using Newtonsoft.Json;

namespace Client.BundleServices.Portable.Classes.Attributes
{
    public class JsonAttributeSerializer : IAttributeSerializer
    {
        public byte[] Serialize(IAttributeDictionary attributes)
        {
            var dictionary = new JsonAttributeDictionary();
            dictionary.Import(attributes);

            // Indented formatting only adds whitespace; Deserialize reads either layout.
            var jsonString = JsonConvert.SerializeObject(dictionary, Formatting.Indented);

            var encoding = new UTF8Encoding();
            var bytes = encoding.GetBytes(jsonString);

            return bytes;
        }

        public IAttributeDictionary Deserialize(byte[] data)
        {
            var encoding = new UTF8Encoding();
            var jsonString = encoding.GetString(data, 0, data.Length);

            // With CheckAdditionalContent off, text after the first complete JSON value is ignored
            // rather than raising an error.
            var deserializerSettings = new JsonSerializerSettings
                                 {
                                     CheckAdditionalContent = false
                                 };

            var dict = JsonConvert.DeserializeObject<JsonAttributeDictionary>(jsonString, deserializerSettings);
            var attributes = dict.Export();
            return attributes;
        }
    }
}
