/*
 * Exposes RegexHelper's service bundle pattern under a second name.
 */
namespace Client.Core.Portable.Helpers
{
    public static class Regexs
    {
        public static string ServiceBundleFileRegex => RegexHelper.ServiceBundleFileRegex;
    }
}
