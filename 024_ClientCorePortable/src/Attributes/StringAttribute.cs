/*
 * Attribute carrying one string value, read back from enum members by EnumExtensions.AsString.
 */
using System;

namespace Client.Core.Portable.Attributes
{
    public class StringAttribute : Attribute
    {
        public string String { get; set; }

        public StringAttribute(string @string)
        {
            String = @string;
        }
    }
}
