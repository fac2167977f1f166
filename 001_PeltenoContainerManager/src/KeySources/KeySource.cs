/*
 * Abstract supplier of per-file keys and an attributes key, configured with a master key.
 */
namespace Pelteno.ContainerManager.KeySources
{
    public abstract class KeySource
    {
        public abstract byte[] getFileKey(string path);

        public abstract byte[] getAttributesKey();

        public abstract void setMasterKey(byte[] masterKey);
    }
}
