/*
 * Serves entries from EPUB files, addressed by URIs whose path contains ".epub", with each call
 * running GetResourceInfoSync on the thread pool. The URI is split into the EPUB path and an inner
 * file path. With no inner path, a fixed EPUB description is returned. Otherwise the EPUB is
 * opened for that one request, and the entry is returned with its size, type and title, read fully
 * into memory when content is asked for. Nothing is cached between requests, and exceptions after
 * the path check become UnknownError results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Pelteno.ContainerManager.Bundles;
using Pelteno.ContainerManager.Helpers;
using Pelteno.ContainerManager.KeySources;
using Pelteno.ContainerManager.Structures;
using Client.BundleServices.Classes;
using Client.Windows.Common.DataProviders.Helpers;

namespace Client.Windows.Common.DataProviders
{
    // Класс занимающийся загрузкой данных документа из пакета 
    internal class EpubFileDataProvider : IResourceDataProvider
    {
        #region Singleton

        /// <summary>
        /// Shared instance; the public constructor also allows separate ones, which hold no state.
        /// </summary>
        public static EpubFileDataProvider Instance = new EpubFileDataProvider();

        #endregion

        #region Constructor

        public EpubFileDataProvider()
        {
        }

        #endregion

        #region IResourceDataProvider methods
        
        //Получить информацию о epub файле
        public Task<ResourceResult> GetResourceInfo(Uri resourceUri)
        {
            // Info requests still open the EPUB and the entry stream to learn its size, but skip
            // the copy.
            return Task.Factory.StartNew(
                    () => GetResourceInfoSync(resourceUri, false, false)
                    );
        }

        //Получить данные в epub файле в массиве байтов
        public Task<ResourceResult> GetResourceData(Uri resourceUri)
        {
            return Task.Factory.StartNew(
                () =>
                {
                    return GetResourceInfoSync(resourceUri, true, false);
                });
        }

        //Получить выбранный объект в виде потока
        public Task<ResourceResult> GetResourceStream(Uri resourceUri)
        {
            return Task.Factory.StartNew(
                () =>
                {
                    return GetResourceInfoSync(resourceUri, false, true);
                });
        }

        public Task<ResourceResult> GetResourceRemoteStream(Uri resourceUri)
        {
            return GetResourceStream(resourceUri);
        }
        //Получить поток по адресу с указанными отсечками 
        public Task<ResourceResult> GetResourceStreamRange(Uri resourceUri, long from, long to)
        {
            return Task.Factory.StartNew(
                () =>
                {
                    // from and to are not passed on, so the range call returns the whole entry
                    // just as GetResourceStream does.
                    return GetResourceInfoSync(resourceUri, false, true);
                });
        }

        //Получить указанное содержимое объекта по адресу
        private ResourceResult GetResourceInfoSync(Uri resourceUri, bool withData, bool withDataStream)
        {
            BundlePath bpath = GetBundlePathFromUri(resourceUri);
            // A URI without ".epub" yields null, and a missing file is rejected before the archive
            // is opened.
            if (bpath == null || !File.Exists(bpath.PathToBundle))
                return new ResourceResult { Status = ResourceResultStatus.NotFound };

            try
            {
                // A URI naming only the EPUB gets an Ok result without opening the file: size 0,
                // the EPUB MIME type, and the file path as title. Data and DataStream stay null
                // even when requested.
                if (String.IsNullOrEmpty(bpath.PathToFile))
                {

                    var properties = new Dictionary<String, Object>
                    {
                        {"size", 0},
                        {"type",  "application/epub+zip"},
                        {"title", bpath.PathToBundle}
                    };

                    return new ResourceResult
                    {
                        Status = ResourceResultStatus.Ok,
                        Address = resourceUri.ToString(),
                        Properties = properties
                    };
                }

                //Открываем epub файл
                using (var epubFile = new EpubZipBundle(bpath.PathToBundle))
                {
                    // Names are compared with String.Equals, ordinal and case-sensitive, against
                    // the path as normalised by GetBundlePathFromUri.
                    if (epubFile.GetFiles().Any(bf => String.Equals(bf, bpath.PathToFile)))
                    {
                        Stream fileStream = epubFile.ReadFile(bpath.PathToFile);

                        var result = new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString() };

                        var properties = new Dictionary<String, Object>();
                        // Size is read from the entry stream's Length before any copy.
                        properties.Add("size", fileStream.Length);
                        String ext = Path.GetExtension(resourceUri.LocalPath);
                        String type = MimeTypeMap.GetMimeType(ext);
                        properties.Add("type", type);
                        // The title is the EPUB file path, not a title of the entry.
                        properties.Add("title", bpath.PathToBundle);
                        result.Properties = properties;
                            
                        // Either flag fills both Data and DataStream from one full copy, and the
                        // source stream is closed even if copying fails.
                        if ( withData | withDataStream)
                        {
                            var stream = new MemoryStream();
                            Stream source = fileStream;
                            try
                            {
                                source.CopyTo(stream);
                                result.Data = stream.ToArray();
                            }
                            finally
                            {
                                source.Close();
                            }

                            stream.Position = 0;
                            // Rewound to 0 so the caller reads from the start; the stream is
                            // handed over undisposed.
                            result.DataStream = stream;
                            result.Data = stream.ToArray();
                        }

                        return result;
                    }

                    return new ResourceResult
                    {
                        Status = ResourceResultStatus.NotFound,
                        Address = resourceUri.ToString(),
                        Properties = new Dictionary<String, Object>
                        {
                            { "error", String.Format("File {0} not found", bpath.PathToFile) }
                        }
                    };
                }
            }
            catch (Exception e)
            {
                // The message goes under "error"; no Address is set.
                return new ResourceResult { Status = ResourceResultStatus.UnknownError, Properties = new Dictionary<String, Object> { { "error", e.Message } } };
            }
        }

        #endregion


        // Класс содержит путь до бандла и путь до файла из URI 
        private class BundlePath
        {
            public String PathToBundle { get; set; }
            public String PathToFile { get; set; }
        }

        // Класс выделяющий путь до бандла и путь до файла из URI 
        private BundlePath GetBundlePathFromUri(Uri uri)
        {
            String fullUrl = uri.ToString();

            // The greedy group ends at the last ".epub" in the URI text; the scheme and its
            // slashes are dropped, and the file group stops before "?" or "#".
            Regex regex = new Regex(@"\w+:/+(?<epub>.*\.epub)/*(?<file>[^\?^#]*)");
            var match = regex.Match(fullUrl);
            if (match.Success)
            {
                String pureEpubPath = match.Groups["epub"].Value;

                // Workaround for windows issue with //C:/
                if (Environment.OSVersion.Platform != PlatformID.Unix)
                {
                    // A one-letter first segment is read as a drive letter, so "C/books/a.epub"
                    // becomes "C:/books/a.epub"; unlike a host-aware path, no "//" prefix is added
                    // here.
                    String[] splitted = pureEpubPath.Split('/');
                    if (splitted[0].Length == 1) splitted[0] = splitted[0] + ":";
                    pureEpubPath = String.Join("/", splitted);
                }
                else
                {
                    // On Unix the slashes the pattern skips hold the root of the absolute path.
                    pureEpubPath = "/" + pureEpubPath;
                }


                BundlePath bpath = new BundlePath();
                bpath.PathToBundle = pureEpubPath;
                // Doubled slashes collapse, then leading dots and slashes go, so
                // "./OEBPS//ch1.xhtml" becomes "OEBPS/ch1.xhtml".
                bpath.PathToFile = match.Groups["file"].Value.Replace("//", "/").TrimStart('.').TrimStart('/');

                return bpath;
            }

            // Null makes GetResourceInfoSync answer NotFound.
            return null;
        }
    }
}
