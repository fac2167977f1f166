/*
 * Typed access to view-state entries: Get converts a stored value with Convert.ChangeType and
 * returns the default when the key is missing or the conversion throws InvalidCastException. Set
 * adds or overwrites the entry.
 */
using System;
using Client.ContentServices.Portable.Interfaces;

namespace Client.ContentServices.Portable.Extensions
{
	public static class ContentViewStateExtensions
	{
		public static T Get<T>(this IContentViewState state, string key, T defaultValue = default(T))
		{
			object value;
			if (state.TryGetValue(key, out value))
				try {
					return (T)Convert.ChangeType(value, typeof(T));
				} catch (InvalidCastException) {
				}
			return defaultValue;
		}

		public static void Set<T>(this IContentViewState state, string key, T value)
		{
			if (!state.ContainsKey(key))
				state.Add(key, null);
			state[key] = value;
		}
	}
}
