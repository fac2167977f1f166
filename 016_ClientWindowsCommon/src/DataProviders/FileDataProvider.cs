/*
 * Answers resources on the local file system from a URI's local path, with each call running
 * GetResourceInfoSync on the thread pool. Files whose extension maps to a bundle or EPUB MIME type
 * are not read; instead they get Moved to the same URI under another scheme. Other files get type,
 * size and two capability flags, plus the bytes or an open stream when asked for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Client.Windows.Common.DataProviders.Helpers;

namespace Client.Windows.Common.DataProviders
{
    // Провайдер данных из файловой системы
    internal class FileDataProvider : IResourceDataProvider
    {
        #region Constructor

        public FileDataProvider()
        {
        }

        #endregion

        #region IResourceDataProvider methods

        public Task<ResourceResult> GetResourceInfo(Uri resourceUri)
        {
            return Task.Factory.StartNew(() =>
            {
                return GetResourceInfoSync(resourceUri, false, false);
            });
        }

        public Task<ResourceResult> GetResourceData(Uri resourceUri)
        {
            return Task.Factory.StartNew(() =>
            {
                return GetResourceInfoSync(resourceUri, true, false);
            });
        }

        public Task<ResourceResult> GetResourceStream(Uri resourceUri)
        {
            return Task.Factory.StartNew(() =>
            {
                return GetResourceInfoSync(resourceUri, false, true);
            });
        }

        public Task<ResourceResult> GetResourceRemoteStream(Uri resourceUri)
        {
            return GetResourceStream(resourceUri);
        }

        // Получить поток по адресу с указанными отсечками 
        public Task<ResourceResult> GetResourceStreamRange(Uri resourceUri, long from, long to)
        {
            // from and to are not used; the whole file comes back as a stream.
            return Task.Factory.StartNew(() =>
            {
                return GetResourceInfoSync(resourceUri, false, true);
            });
        }

        #endregion

        private ResourceResult GetResourceInfoSync(Uri resourceUri, bool withData, bool withDataStream)
        {
            // LocalPath gives the unescaped file-system form of the URI path, which is what
            // File.Exists and FileStream expect.
            string path = resourceUri.LocalPath;

            // Если файл не найден, отдаем ошибку
            if (!File.Exists(path))
            {
                return new ResourceResult { Address = resourceUri.ToString(), Status = ResourceResultStatus.NotFound };
            }

            // Пакеты и epub перенаправляем на соответствующую схему
            string type = MimeTypeMap.GetMimeType(Path.GetExtension(path));

            if (type == "application/x-obbetro-zipbundle" )
            {
                var uri = new Uri(resourceUri.ToString().Replace("file://", "aggbundle://"));
                return new ResourceResult { Address = uri.ToString(), Status = ResourceResultStatus.Moved };
            }
            if (type == "application/x-pelteno-zipbundle" || type == "application/x-pelteno-azbukabundle")
            {
                var uri = new Uri(resourceUri.ToString().Replace("file://", "azbundle://"));
                return new ResourceResult { Address = uri.ToString(), Status = ResourceResultStatus.Moved };
            }
            if (type == "application/epub+zip")
            {
                var uri = new Uri(resourceUri.ToString().Replace("file://", "epub://"));
                return new ResourceResult { Address = uri.ToString(), Status = ResourceResultStatus.Moved };
            }

            try
            {
                // Properties are built before any content is read, so an info call costs only a
                // FileInfo lookup.
                FileInfo file = new FileInfo(path);
                var properties = new Dictionary<String, Object>();
                properties.Add("type", type);
                properties.Add("size", file.Length);
                properties.Add("exportable", true);
                properties.Add("printable", true);
                var result = new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString(), Properties = properties };
                if (withData)
                {
                    // FileShare.ReadWrite lets the file be read while other handles have it open
                    // for writing. The whole file is copied into memory, and all three streams are
                    // disposed.
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var bs = new BufferedStream(fs))
                    using (var ms = new MemoryStream())
                    {
                        bs.CopyTo(ms);
                        result.Data = ms.ToArray();
                    }
                }
                if (withDataStream)
                {
                    // This stream stays open and belongs to the caller, who must dispose it to
                    // release the file handle.
                    BufferedStream stream = new BufferedStream(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                    result.DataStream = stream;
                }
                return result;
            }
            catch (IOException)
            {
                // Only IOException and its subclasses map to AccessDenied; any other exception
                // faults the returned task.
                return new ResourceResult { Address = resourceUri.ToString(), Status = ResourceResultStatus.AccessDenied };
            }
        }

    }
}
