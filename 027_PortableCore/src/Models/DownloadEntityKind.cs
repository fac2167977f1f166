/*
 * Download entity kinds; the upper-case names and ProductsCatalog are aliases sharing earlier
 * members' values, so they compare equal.
 */
namespace Portable.Core.Models
{
    public enum DownloadEntityKind
    {
        Unknown,
        Signature,
        License,
        Bundle,
        SoftwareKey,
        Cover,
        Application,
        Image,
        SIGNATURE_BUNDLE = Signature,
        LICENSE = License,
        CONTENT_BUNDLE = Bundle,
        SOFTWARE_KEY = SoftwareKey,
        COVER = Cover,
        ProductsCatalog = Bundle
    }
}
