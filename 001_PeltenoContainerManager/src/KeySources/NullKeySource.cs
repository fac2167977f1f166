namespace Pelteno.ContainerManager.KeySources
{
    /// <summary>
    /// Key source of unencrypted (NULL cipher) bundles: there are no keys.
    /// </summary>
    public class NullKeySource : KeySource
    {
        private static readonly byte[] NoKey = new byte[0];

        public override byte[] getFileKey(string path)
        {
            return NoKey;
        }

        public override byte[] getAttributesKey()
        {
            return NoKey;
        }

        public override void setMasterKey(byte[] masterKey)
        {
        }
    }
}
