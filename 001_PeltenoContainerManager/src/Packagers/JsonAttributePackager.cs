/*
 * Packs an attribute set as one JSON object keyed by attribute name, each value wrapped with a
 * type tag, and unpacks by switching on that tag to restore the .NET type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pelteno.ContainerManager.AttributeSets;

namespace Pelteno.ContainerManager.Packagers
{
    /// <summary>
    /// UTF-8 JSON, each value tagged with its type: { "name": { "type": "string|int|double|bool|blob", "value": ... } },
    /// the form of 005 JsonAttributeSerializer. Ints come back as long, blobs are base64.
    /// </summary>
    class JsonAttributePackager : AttributePackager
    {
        public override byte[] pack(AttributeSet attributes)
        {
            var root = new JObject();
            foreach (var name in attributes.getAttributeNames())
            {
                var value = attributes.getAttribute(name);
                // Values of other types, such as float, keep the tag "unknown"; unpack has no case
                // for it, so they are dropped when read back.
                string type = "unknown";
                if (value is string) type = "string";
                // int, long and short all share the tag "int".
                if (value is int || value is long || value is short) type = "int";
                if (value is double) type = "double";
                if (value is bool) type = "bool";
                if (value is byte[])
                {
                    type = "blob";
                    value = Convert.ToBase64String((byte[])value);
                }
                // A null value is written as JSON null.
                root[name] = new JObject { { "type", type }, { "value", value == null ? JValue.CreateNull() : JToken.FromObject(value) } };
            }
            return Encoding.UTF8.GetBytes(root.ToString(Formatting.Indented));
        }

        public override void unpack(byte[] data, AttributeSet attributes)
        {
            // With CheckAdditionalContent off, text after the root object is ignored rather than
            // rejected.
            var root = JsonConvert.DeserializeObject<Dictionary<string, JObject>>(Encoding.UTF8.GetString(data), new JsonSerializerSettings { CheckAdditionalContent = false });
            foreach (var pair in root)
            {
                var value = pair.Value["value"];
                switch ((string)pair.Value["type"])
                {
                    case "string":
                        attributes.setAttribute(pair.Key, (string)value);
                        break;
                    case "int":
                        // The JSON integer is read as long, so setAttribute stores it unchanged.
                        attributes.setAttribute(pair.Key, (long)value);
                        break;
                    case "double":
                        attributes.setAttribute(pair.Key, (double)value);
                        break;
                    case "bool":
                        attributes.setAttribute(pair.Key, (bool)value);
                        break;
                    case "blob":
                        attributes.setAttribute(pair.Key, Convert.FromBase64String((string)value));
                        break;
                }
            }
        }
    }
}
