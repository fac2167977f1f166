/*
 * Serves read-only bundle data over GET: bundle info, the bundle's file list, a signature picked
 * by key number, and per-file info and data. Each action first bumps a metrics counter, then gets
 * the BundlesController from WebServer.GetServiceReference(this).Controllers and passes catalogId
 * and bundleId (plus keyNumber or pathToFile) on to it unchanged. Stream results go to
 * RangedStream.MakeStreamResponseFrom together with the current Request as
 * application/octet-stream, while the file list is returned as a sequence for Web API to
 * serialize. A NotFoundContentServiceException becomes a 404 whose reason phrase carries the
 * packed server message; other exceptions pass through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using Client.BundleServices.Portable.Exceptions;
using ContentService.AppMetrics;
using ContentService.Controllers;
using ContentService.Exceptions;
using ContentService.Portable.Entities;
using ContentService.WebApplication.WebApi.Helpers;

namespace ContentService.WebApplication.WebApi
{
    public class BundlesDataController : ApiController
    {
        [ActionName("info")]
        [AcceptVerbs("GET")]
        public async Task<HttpResponseMessage> GetBundleInfo(string catalogId, string bundleId)
        {
            // The counter is bumped before the lookup, so not-found and failed requests are
            // counted as well.
            MetricsAggregator.Increment("Controller: Bundles Info");

            try
            {
                // The bundles controller is awaited inside the try, so a
                // NotFoundContentServiceException from getting it is caught along with one from
                // the lookup itself.
                ContentService.Controllers.BundlesController controller = await WebServer.GetServiceReference(this).Controllers.GetBundlesController();
                Stream bundleInfo = await controller.GetBundleInfo(catalogId, bundleId);

                // The stream, the current Request and the media type go to RangedStream, and the
                // HttpResponseMessage it builds is returned as is.
                return await RangedStream.MakeStreamResponseFrom(Request, bundleInfo, "application/octet-stream");
            }
            catch (NotFoundContentServiceException exception)
            {
                // Throwing HttpResponseException makes Web API send this prepared 404 rather than
                // an error response; the packed message travels in the reason phrase, which
                // HttpResponseMessage refuses if it contains CR or LF.
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage()
                };

                throw new HttpResponseException(response);
            }
        }

        [ActionName("files")]
        [AcceptVerbs("GET")]
        public async Task<IEnumerable<string>> GetBundleFiles(string catalogId, string bundleId)
        {
            MetricsAggregator.Increment("Controller: Bundles Files");
            try
            {
                ContentService.Controllers.BundlesController controller = await WebServer.GetServiceReference(this).Controllers.GetBundlesController();
                // Awaiting here, inside the try, lets a NotFoundContentServiceException raised by
                // the async call reach the catch below instead of escaping through the returned
                // task.
                return await controller.GetBundleFiles(catalogId, bundleId);
            }
            catch (NotFoundContentServiceException exception)
            {
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage()
                };

                throw new HttpResponseException(response);
            }
        }

        [ActionName("signature")]
        [AcceptVerbs("GET")]
        public async Task<HttpResponseMessage> GetBundleSignature(string catalogId, string bundleId, string keyNumber)
        {
            MetricsAggregator.Increment("Controller: Bundles Signatures");

            try
            {
                ContentService.Controllers.BundlesController controller = await WebServer.GetServiceReference(this).Controllers.GetBundlesController();
                // keyNumber is passed on as the raw string with no check made here.
                Stream stream = await controller.GetBundleSignature(catalogId, bundleId, keyNumber);
                return await RangedStream.MakeStreamResponseFrom(Request, stream, "application/octet-stream");
            }
            catch (NotFoundContentServiceException exception)
            {
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage()
                };

                throw new HttpResponseException(response);
            }
        }

        [ActionName("file_info")]
        [AcceptVerbs("GET")]
        public async Task<HttpResponseMessage> GetBundleFileInfo(string catalogId, string bundleId, string pathToFile)
        {
            MetricsAggregator.Increment("Controller: Bundles FileInfo");
            try
            {
                ContentService.Controllers.BundlesController controller = await WebServer.GetServiceReference(this).Controllers.GetBundlesController();
                // The file info stream is awaited inline as an argument, so a failure while
                // getting it is still caught by both handlers below.
                return await RangedStream.MakeStreamResponseFrom(Request, await controller.GetBundleFileInfo(catalogId, bundleId, pathToFile), "application/octet-stream");
            }
            catch (NotFoundContentServiceException exception)
            {
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage()
                };

                throw new HttpResponseException(response);
            }
            catch (PeltenoBundleSourceFileNotFoundException)
            {
                // PeltenoBundleSourceFileNotFoundException is handled on this action only; it is
                // given the same 404 shape by packing a new NotFoundContentServiceException with
                // the fixed text "Resource not found", so clients parse one format for both cases.
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = new NotFoundContentServiceException("Resource not found").CreatePackedServerMessage()
                };

                throw new HttpResponseException(response);
            }
        }

        [ActionName("file_data")]
        [AcceptVerbs("GET")]
        public async Task<HttpResponseMessage> GetBundleFileData(string catalogId, string bundleId, string pathToFile)
        {
            MetricsAggregator.Increment("Controller: Bundles FileData");

            try
            {
                ContentService.Controllers.BundlesController controller = await WebServer.GetServiceReference(this).Controllers.GetBundlesController();
                // Same pattern as info; unlike file_info, a
                // PeltenoBundleSourceFileNotFoundException thrown here is not caught and passes
                // through.
                Stream fileData = await controller.GetBundleFileData(catalogId, bundleId, pathToFile);

                return await RangedStream.MakeStreamResponseFrom(Request, fileData, "application/octet-stream");
            }
            catch (NotFoundContentServiceException exception)
            {
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = exception.CreatePackedServerMessage()
                };

                throw new HttpResponseException(response);
            }

        }
    }
}
