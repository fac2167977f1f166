/*
 * Formats the header resolver reports; it never returns None itself.
 */
namespace Client.BundleServices.Portable.Enums
{
    public enum LocalBundleType
    {
        None,
        Zip,
        Pelteno
    }
}
