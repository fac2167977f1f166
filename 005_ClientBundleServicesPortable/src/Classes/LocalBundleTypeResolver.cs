/*
 * Identifies a local bundle's format by reading the stream's leading bytes and comparing them with
 * known header strings, throwing when none is a prefix.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Client.BundleServices.Portable.Enums;
using Client.BundleServices.Portable.Exceptions;
using Client.BundleServices.Portable.Interfaces;

namespace Client.BundleServices.Portable.Classes
{
    public class LocalBundleTypeResolver : ILocalBundleTypeResolver
    {
        private readonly Dictionary<string, LocalBundleType> _fileHeadersDictionary;

        public LocalBundleType Resolve(Stream stream)
        {
            // Reads as many bytes as the longest header has characters, six for the second key; a
            // shorter stream leaves zero bytes at the buffer's end, which can still match the
            // two-character header.
            var headerMaxLength = _fileHeadersDictionary.Keys.Max(header => header.Length);

            var buffer = new byte[headerMaxLength];
            stream.Read(buffer, 0, headerMaxLength);
            // Rewinds to the start, not to the caller's position, so the stream must be seekable.
            stream.Seek(0, SeekOrigin.Begin);

            var fileHeader = Encoding.UTF8.GetString(buffer, 0, headerMaxLength);

            foreach (var pair in _fileHeadersDictionary)
            {
                if (fileHeader.StartsWith(pair.Key))
                {
                    return pair.Value;
                }
            }

            throw new CouldNotResolveLocalBundleSourceTypeException();
        }

        public LocalBundleTypeResolver()
        {
            _fileHeadersDictionary = new Dictionary<string, LocalBundleType>
                                     {
                                         {$"{(char) 80}{(char) 75}", LocalBundleType.Zip},
                                         {$"{(char) 65}{(char) 90}{(char) 66}{(char) 85}{(char) 75}{(char) 65}", LocalBundleType.Pelteno}
                                     };
        }
    }
}
