/*
 * Builds a key source from its type name, matched without regard to case; unknown names throw
 * NotSupportedException.
 */
using System;

namespace Pelteno.ContainerManager.KeySources
{
    public class KeySourceFactory
    {
        public static KeySource createKeySource(string type)
        {
            // For example, "grd_v1" upper-cases to "GRD_V1"; a null type throws before the switch.
            switch (type.ToUpper())
            {
                case "NULL":
                    return new NullKeySource();
                case "GRD_V1":
                    return new GrdV1KeySource();
                default:
                    throw new NotSupportedException("Unknown key source: " + type);
            }
        }
    }
}
