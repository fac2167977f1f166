/*
 * Bundle kinds a request can parse to; None marks a failed parse.
 */
namespace Client.BundleServices.Portable.Enums
{
    public enum BundleType
    {
        None,
        Agg,
        AggZip,
        Epub
    }
}
