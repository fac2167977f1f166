/*
 * Reads named values from a UriRequest's Parameters map, with one accessor for each of the keys
 * declared below. Every accessor goes through Get, which checks for the key before indexing, so a
 * missing key yields null instead of an exception.
 */
using Client.Core.Portable.Models;

namespace Client.Core.Portable.Extensions
{
    public static class UriRequestExtensions
    {
        /// <summary>
        /// All keys are lowercase literals; whether a key such as "ContentItemId" also matches
        /// depends on how Parameters compares its keys.
        /// </summary>
        private const string ContentItemIdKey = "contentitemid";

        private const string BundleIdKey = "bundleid";

        private const string FilePathKey = "filepath";

        private const string PathKey = "path";
        private const string DeviceSnKey = "devicesn";

        private const string SubscriptionIdKey = "subscriptionid";

        private const string LeaseIdKey = "leaseid";

        public static string Get(this UriRequest request, string key)
        {
            return request.Parameters.ContainsKey(key) ? request.Parameters[key] : null;
        }

        public static string ContentItemId(this UriRequest request)
        {
            return request.Get(ContentItemIdKey);
        }

        public static string SubscriptionId(this UriRequest request)
        {
            return request.Get(SubscriptionIdKey);
        }

        public static string LeaseId(this UriRequest request)
        {
            return request.Get(LeaseIdKey);
        }

        public static string BundleId(this UriRequest request)
        {
            return request.Get(BundleIdKey);
        }

        public static string FilePath(this UriRequest request)
        {
            return request.Get(FilePathKey);
        }

        public static string Path(this UriRequest request)
        {
            return request.Get(PathKey);
        }

        public static string DeviceSn(this UriRequest request)
        {
            return request.Get(DeviceSnKey);
        }
    }
}
