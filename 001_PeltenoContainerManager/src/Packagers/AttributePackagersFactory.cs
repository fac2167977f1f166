/*
 * Picks an attribute packager by type name; unknown names throw NotSupportedException.
 */
using System;

namespace Pelteno.ContainerManager.Packagers
{
    public class AttributePackagersFactory
    {
        public static AttributePackager createAttributesPackager(string type)
        {
            // Upper-cased first, so "json" and "Json" both select the JSON packager.
            switch (type.ToUpper())
            {
                case "JSON":
                    return new JsonAttributePackager();
                case "RAW":
                    return new RawAttributePackager();
                default:
                    throw new NotSupportedException("Unknown attribute packager: " + type);
            }
        }
    }
}
