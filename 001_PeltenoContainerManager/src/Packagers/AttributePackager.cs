/*
 * Turns an attribute set into bytes and back; unpack adds the decoded values to a set the caller
 * supplies.
 */
using Pelteno.ContainerManager.AttributeSets;

namespace Pelteno.ContainerManager.Packagers
{
    public abstract class AttributePackager
    {
        public abstract byte[] pack(AttributeSet attributes);

        public abstract void unpack(byte[] data, AttributeSet attributes);
    }
}
