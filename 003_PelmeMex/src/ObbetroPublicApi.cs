/*
 * Wraps the public catalog and storage endpoints. Each method builds a route from
 * ObbetroApi.Router, and all but the download-link method await one REST call through RestFor and
 * return its result. The methods share no state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalraRex;
using PelmeMex.Interfaces;
using PelmeMex.Requests;
using Client.REST;

namespace PelmeMex
{
    internal class ObbetroPublicApi : IObbetroPublicApi
    {
        public async Task<IEnumerable<Bundle>> GetCatalogBundles(string catalogId)
        {
            var bundles = await RestFor<IList<Bundle>>.To(ObbetroApi.Router.CatalogBundles(catalogId)).Get();
            return bundles;
        }

        public async Task<string> GetTorrentFile(ResourceRef resource)
        {
            var torrent = await RestFor<string>.To(ObbetroApi.Router.StorageTorrent(resource.Id)).Get();
            return torrent;
        }

        public async Task<string> GetDownloadLink(ResourceRef resource)
        {
            // No request is sent here: the storage route string itself is returned as the link,
            // and the method completes without awaiting anything.
            var download = ObbetroApi.Router.StorageData(resource.Id);
            return download;
        }

        public async Task<ResourceRef> GenerateSignature(string catalogId, string bundleId, string keyNumber, byte[] license)
        {
            // The raw license bytes are sent as Base64 text, for example bytes 1, 2, 3 become
            // "AQID"; a null license makes Convert.ToBase64String throw before any request is
            // made.
            var request = new PostSignature{ KeyNumber = keyNumber, LicenseBase64 = Convert.ToBase64String(license) };

            var signature = await RestFor<ResourceRef>
                .To(ObbetroApi.Router.Signature(catalogId, bundleId))
                .With(request)
                .Post();
            return signature;
        }

        public async Task SendVenderUsageLog(VendorUsageLog vendorUsage)
        {
            // Only these five device fields are copied into the request body.
            var request = new PostVendorUsage
            {
                DeviceModel = vendorUsage.DeviceModel,
                DeviceType = vendorUsage.DeviceType,
                OS = vendorUsage.OS,
                OSVersion = vendorUsage.OSVersion,
                ProcessorType = vendorUsage.ProcessorType
            };

            // Nothing as the result type means the caller gets no response data, only completion.
            await RestFor<Nothing>.To(ObbetroApi.Router.UsageVendor()).With(request).Post();
        }
    }
}
