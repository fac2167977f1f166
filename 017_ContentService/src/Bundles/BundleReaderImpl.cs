/*
 * Opens one bundle file as an AggBundle and serves its properties, file list, per-file properties
 * and file contents as tasks. GetFileStream records each stream it returns, so Close can close
 * them before disposing the opened bundles; after Close, neither the reader nor any stream it gave
 * out should be used. Opening and closing each increment a metrics counter, so the two counts can
 * be compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Pelteno.Commons.Utils;
using Client.BundleServices.Classes;
using ContentService.AppMetrics;
using ContentService.Interfaces;

namespace ContentService.Bundles
{
    public class BundleReaderImpl : IBundleReader
    {
        private readonly string _path;
        private readonly string _bundleType;
        private readonly AggBundle _mainBundle;

        const int BufferingThreshold = 1048576;

        private static readonly IFileTypeDeterminator TypeDeterminator;

        /// <summary>
        /// Close releases everything in these lists; only the constructor adds to the bundle list,
        /// while each GetFileStream call adds to the stream list.
        /// </summary>
        private readonly List<AggBundle> _openedBundles = new List<AggBundle>();
        private readonly List<Stream> _openedStreams = new List<Stream>();

        public BundleReaderImpl(string path)
        {
            MetricsAggregator.Increment("Internal: Bundle Open");

            _path = path;
            _mainBundle = new AggBundle(_path);
            _openedBundles.Add(_mainBundle);
        }

        static BundleReaderImpl()
        {
            TypeDeterminator = new MagicNumberFileTypeDeterminator(new Dictionary<string, byte[]>
            {
                {"PELTENO/AES/RAW", Encoding.ASCII.GetBytes("PELTENO")},
                {"ZIP/AES/RAW", Encoding.ASCII.GetBytes("PK")}
            });
        }

        public async Task<Stream> GetBundleInfo()
        {
            // Yielding hands the task back to the caller before the properties are read.
            await Task.Yield();
            return _mainBundle.ReadProperties();
        }

        public async Task<string[]> GetFilesList()
        {
            return new List<string>(_mainBundle.GetFiles()).ToArray();
        }

        public async Task<Stream> GetFileInfo(string pathToFile)
        {
            return _mainBundle.ReadFileProperties(pathToFile);
        }

        public async Task<long> GetFileLength(string pathToFile)
        {
            // The stream is opened only to read its Length and is disposed at once, so Close never
            // needs to track it.
            using (var stream = _mainBundle.ReadFile(pathToFile))
            {
                return stream.Length;
            }
        }

        public async Task<Stream> GetFileStream(string pathToFile)
        {
            var stream = _mainBundle.ReadFile(pathToFile);
            // The list is locked because callers can request streams while another thread runs
            // Close.
            lock (_openedStreams)
            {
                _openedStreams.Add(stream);
            }

            return stream;
        }



        public async Task Close()
        {
            MetricsAggregator.Increment("Internal: Bundle Close");

            lock (_openedStreams)
            {
                _openedStreams.ForEach(s =>
                {
                    s.Close();
                });

                // Because both lists are cleared, a second Close finds nothing left to close,
                // though it still counts a close in the metrics.
                _openedStreams.Clear();
            }

            _openedBundles.ForEach(b =>
            {
                b.Dispose();
            });

            _openedBundles.Clear();
        }
    }
}
