/*
 * License artifact whose base string is leaseId/keyNumber, so lease L1 with key 42 gives L1/42;
 * catalog id is kept but not included, and Body holds raw bytes.
 */
namespace Portable.Core.Models
{
    public class LicenseInfo : Artifact
    {
        public LicenseInfo(string leaseId, string catalogId, string keyNumber)
            : base(string.Format("{0}/{1}", leaseId, keyNumber))
        {
            LeaseId = leaseId;
            CatalogId = catalogId;
            KeyNumber = keyNumber;
        }

        public string LeaseId { get; private set; }

        public string CatalogId { get; private set; }

        public string KeyNumber { get; private set; }

        public byte[] Body { get; set; }
    }
}
