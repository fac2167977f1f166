/*
 * Contract for objects that store and return a signature as bytes.
 */
namespace ContainerManager.Commons
{
    public interface Signable
    {
        void writeSignature(byte[] signature);

        byte[] readSignature();
    }
}
