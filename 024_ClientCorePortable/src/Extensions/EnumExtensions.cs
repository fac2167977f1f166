/*
 * Finds the enum field named by the value's ToString and returns its StringAttribute text, or null
 * when the field has no such attribute.
 */
using System.Reflection;
using Client.Core.Portable.Attributes;

namespace Client.Core.Portable.Extensions
{
    public static class EnumExtensions
    {
        public static string AsString<TEnum>(this TEnum @enum)
        {
            var attribute = typeof (TEnum).GetRuntimeField(@enum.ToString()).GetCustomAttribute<StringAttribute>();
            return attribute == null ? null : attribute.String;
        }
    }
}
