/*
 * Carries the settings for a bundle request as a plain settable property bag. Nothing here
 * validates or defaults a value, so every string starts null and SourceType starts at its enum's
 * default.
 */
using Client.Core.Portable.Enums;

namespace Client.Core.Portable.Models
{
    public class BundleRequest
    {
        public string BaseUri { get; set; }
        public BundleSourceType SourceType { get; set; }
        public string SubscriptionId { get; set; }
        public string LeaseId { get; set; }
        public string ContentItemId { get; set; }
        public string FilePath { get; set; }
        public string BundleId { get; set; }
        public string Path { get; set; }
        public string DeviceSn { get; set; }
        public string CryptorType { get; set; }
        public string AttributeSerializerType { get; set; }
        public string KeyProviderType { get; set; }
    }
}
