/*
 * Holds a text with a default value and a ru_RU variant, picks one by culture, and converts
 * implicitly to and from string.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Models.Portable
{
    public class LocalizedString
    {
        [JsonProperty("default")]
        public string Default { get; set; }
        [JsonProperty("ru_RU")]
        public string ru_RU { get; set; }

        public static implicit operator string(LocalizedString value)
        {
            // A null LocalizedString converts to a null string instead of throwing.
            if (value == null) return null;
            return value.GetValue();
        }

        public static implicit operator LocalizedString(string value)
        {
            // Only Default is filled, so the value reads back the same for every culture.
            return new LocalizedString() { Default = value };
        }

        public string GetValue()
        {
            return GetValue(CultureInfo.CurrentCulture);
        }

        public string GetValue(CultureInfo cultureInfo)
        {
            var cultureName = cultureInfo.Name;
            // Culture "ru-RU" becomes "ru_RU" and matches the ru_RU property by substring. Neutral
            // "ru" matches it too, while "en-US" matches nothing and falls back to Default.
            var propertyName = cultureName.Replace("-", "_");
            var property = typeof(LocalizedString).GetRuntimeProperties()
                .FirstOrDefault(p => p.Name.Contains(propertyName));
            if (property != null)
            {
                object value = property.GetValue(this);
                // A matching property whose value is null also falls back to Default.
                if (value != null)
                {
                    return value.ToString();
                }
            }
            return Default;
        }
    }
}
