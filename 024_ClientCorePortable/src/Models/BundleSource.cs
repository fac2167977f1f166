/*
 * Pairs a URL string with a bundle id as two settable properties.
 */
namespace Client.Core.Portable.Models
{
    public class BundleSource
    {
        public string Url { get; set; }
        public string BundleId { get; set; }
    }
}
