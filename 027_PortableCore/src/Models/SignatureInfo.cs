/*
 * Signature artifact whose base string is bundleId/keyNumber, so B7 with key 3 gives B7/3; catalog
 * id is kept but not included, and Body holds raw bytes.
 */
namespace Portable.Core.Models
{
    public class SignatureInfo : Artifact
    {
        public SignatureInfo(string bundleId, string catalogId, string keyNumber) :
            base(string.Format("{0}/{1}", bundleId, keyNumber))
        {
            BundleId = bundleId;
            KeyNumber = keyNumber;
            CatalogId = catalogId;
        }

        public string CatalogId { get; private set; }

        public string BundleId { get; private set; }

        public string KeyNumber { get; private set; }

        public byte[] Body { get; set; }
    }
}
