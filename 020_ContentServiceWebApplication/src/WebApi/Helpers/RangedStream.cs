/*
 * Builds an HTTP response from a stream and honours the request's byte Range header.
 * MakeStreamResponseFrom checks the range with RangesParser and picks status 416, 200 or 206. With
 * a Range header it sends the slice through CreatePartialContent inside PushStreamContent; without
 * one it hands the whole stream to StreamContent. The stream's Length is read first, and on the
 * ranged path the stream is also sought, so it must support both.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using ContentService.Controllers.Helpers;
using ContentService.WebApplication.Properties;

namespace ContentService.WebApplication.WebApi.Helpers
{
    public static class RangedStream
    {
        public static async Task<HttpResponseMessage> MakeStreamResponseFrom(this HttpRequestMessage request, Stream inputStream, string mediaType = "application/octet-stream")
        {
            // The parser is built from the stream's Length before the validity check, so even a
            // request that is refused needs a stream that reports its length.
            RangesParser parser = new RangesParser(request.Headers.Range, inputStream.Length);
            if (!parser.IsValid)
            {
                return request.CreateResponse(HttpStatusCode.RequestedRangeNotSatisfiable);
            }

            // A range that covers the whole stream gets 200 rather than 206, but because the Range
            // header is present it still goes down the pushed path below.
            HttpResponseMessage response = new HttpResponseMessage(parser.IsFullLength ? HttpStatusCode.OK : HttpStatusCode.PartialContent);
            response.Headers.AcceptRanges.Add("bytes");

            if (request.Headers.Range != null)
            {
                // The callback runs when the body is written, after this method has returned. Its
                // using blocks dispose both streams once the copy ends, and closing outputStream
                // finishes the body.
                response.Content = new PushStreamContent((outputStream, httpContent, transpContext) =>
                {
                    using (outputStream)
                    using (var stream = inputStream)
                    {
                        CreatePartialContent(stream, outputStream, parser.From, parser.To);
                    }
                }, mediaType);

                // This length must equal the number of bytes CreatePartialContent writes, which is
                // to - from + 1.
                response.Content.Headers.ContentLength = parser.Count;
            }
            else
            {
                response.Content = new StreamContent(inputStream);
                response.Content.Headers.ContentLength = inputStream.Length;
                response.Content.Headers.ContentType = new MediaTypeHeaderValue(mediaType);
            }

            return response;
        }

        private static void CreatePartialContent(Stream inputStream, Stream outputStream, long from, long to)
        {
            long count = to - from + 1;
            // The buffer is a tenth of the range, kept between 256 KiB and 10 MiB. For a
            // 1,000,000-byte range the tenth is 100,000, which rises to 262,144. For a 500 MiB
            // range the tenth is 50 MiB, which is capped at 10 MiB.
            byte[] buffer = new byte[(int)Math.Max(256L << 10, Math.Min(count / 10, 10L << 20))];

            // An exception while seeking, reading or writing is caught and dropped. By then the
            // status and headers have already been sent.
            try
            {
                inputStream.Seek(from, SeekOrigin.Begin);
                while (true)
                {
                    // Each read is capped at the bytes still owed. When count reaches 0, Read is
                    // asked for 0 bytes and returns 0, which ends the loop. An early end of stream
                    // ends it the same way.
                    int readed = inputStream.Read(buffer, 0, (int)Math.Min(count, buffer.LongLength));
                    if (readed == 0)
                    {
                        break;
                    }

                    outputStream.Write(buffer, 0, readed);
                    count -= readed;
                }
            }
            catch (Exception)
            { }
        }
    }
}
