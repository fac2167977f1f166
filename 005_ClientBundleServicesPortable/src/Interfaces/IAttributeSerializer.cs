/*
 * Converts attribute dictionaries to bytes and back, here as tagged JSON or name=value lines.
 */
namespace Client.BundleServices.Portable.Interfaces
{
    public interface IAttributeSerializer
    {
        byte[] Serialize(IAttributeDictionary attributes);

        IAttributeDictionary Deserialize(byte[] data);
    }
}
