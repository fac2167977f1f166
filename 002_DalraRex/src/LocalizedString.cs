/*
 * Stores one text per culture key plus a fallback under the default key, and converts to and from
 * plain strings.
 */
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace DalraRex
{
	public class LocalizedString : Dictionary<string, string>
	{
		private const string DefaultValueKey = "default";

		public static implicit operator string(LocalizedString value)
		{
			return value == null ? null : value.GetValue();
		}
		public static implicit operator LocalizedString(string value)
		{
			var result = new LocalizedString();

			result.Add(DefaultValueKey, value);

			return result;
		}

		public string GetValue()
		{
			return GetValue(CultureInfo.CurrentCulture);
		}

		public string GetValue(CultureInfo cultureInfo)
		{
			// Culture names use underscores here, so en-US looks up en_US; a missing key falls
			// back to Default, which is an empty string when no default key exists.
			var cultureName = cultureInfo.Name.Replace("-", "_");
			return !ContainsKey(cultureName) ? Default : this[cultureName];
		}

		[JsonIgnore]
		public string Default
		{
			get { return !ContainsKey(DefaultValueKey) ? string.Empty : this[DefaultValueKey]; }
		}
	}
}
