/*
 * Exception type with no message or data of its own, marked serializable.
 */
using System;

namespace Pelteno.ContainerManager.Bundles.Exceptions
{
    [Serializable]
    public class NoSuchBundleException : Exception
    {
        public NoSuchBundleException()
        {
        }
    }
}
