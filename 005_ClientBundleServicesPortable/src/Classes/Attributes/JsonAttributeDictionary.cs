/*
 * Converts attribute dictionaries to and from a JSON-ready map in which each entry holds a type
 * tag beside its value. Import tags the live values for Newtonsoft.Json to write; after reading,
 * Export uses each tag to cast or decode the value into a new AttributeDictionary.
 */
using System;
using System.Collections.Generic;
using Client.BundleServices.Portable.Enums;
using Client.BundleServices.Portable.Interfaces;
using Newtonsoft.Json;

namespace Client.BundleServices.Portable.Classes.Attributes
{
    public class JsonAttributeDictionary : Dictionary<string, JsonAttributeDictionary.JsonAttribute>
    {
        public JsonAttributeDictionary()
        {
        }

        public JsonAttributeDictionary(IDictionary<string, JsonAttribute> dictionary)
            : base(dictionary)
        {
        }

        /// <summary>
        /// Add throws on a name already present, so importing into an instance that already holds
        /// one of the names fails.
        /// </summary>
        public void Import(IAttributeDictionary attributes)
        {
            foreach (string name in attributes.GetNames())
            {
                var value = attributes[name];

                // The checks are separate ifs, but a value has one runtime type, so at most one
                // matches; int, long and short share the int tag, and float, decimal and other
                // types stay unknown.
                var type = "unknown";
                if (value is string)
                {
                    type = "string";
                }
                if ((value is int) || (value is long) || (value is short))
                {
                    type = "int";
                }
                if ((value is double))
                {
                    type = "double";
                }
                if ((value is bool))
                {
                    type = "bool";
                }
                if ((value is byte[]))
                {
                    // Newtonsoft.Json writes byte arrays as base64 strings, which the blob case in
                    // Export decodes.
                    type = "blob";
                }

                this.Add(name, new JsonAttribute { Type = type, Value = value });
            }
        }

        public IAttributeDictionary Export()
        {
            IAttributeDictionary attributes = new AttributeDictionary();

            foreach (var kv in this)
            {
                var name = kv.Key;
                var value = kv.Value;

                // Entries tagged unknown, or with any other tag, match no case and are dropped.
                switch (value.Type)
                {
                    case "string":
                        attributes[name] = (string)value.Value;
                        break;
                    case "int":
                        // Newtonsoft.Json reads whole JSON numbers into object properties as long,
                        // so an imported int 5 comes back as long 5.
                        attributes[name] = (long)value.Value;
                        break;
                    case "double":
                        attributes[name] = (double)value.Value;
                        break;
                    case "bool":
                        attributes[name] = (bool)value.Value;
                        break;
                    case "blob":
                        attributes[name] = Convert.FromBase64String((string)value.Value);
                        break;
                }
            }

            return attributes;
        }

        public class JsonAttribute
        {
            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("value")]
            public object Value { get; set; }
        }
    }
}
