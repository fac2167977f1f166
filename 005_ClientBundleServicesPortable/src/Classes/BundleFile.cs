/*
 * Wraps a content stream with a size and title, and on Read returns a seekable stream cut or
 * extended to that size.
 */
using System.IO;
using Client.BundleServices.Portable.Interfaces;
using Client.ContentServices.Portable.Classes;
using Client.ContentServices.Portable.Extensions;

namespace Client.BundleServices.Portable.Classes
{
    public class BundleFile : ContentFile, IBundleFile
    {
        public BundleFile(Stream stream, long size, string title)
            : base(stream)
        {
            Title = title;
            Size = size;
        }

        /// <summary>
        /// Takes the size from stream.Length, which throws for streams that cannot report a length.
        /// </summary>
        public BundleFile(Stream stream, string title)
            : this(stream, stream.Length, title)
        {
        }

        public BundleFile(Stream stream)
            : this(stream, null)
        {
        }

        public override Stream Read()
        {
            var stream = base.Read();

            if (!stream.CanSeek)
            {
                stream = stream.ToMemoryStream(true);
            }

            // A Size of zero or less leaves the length as read; for example Size 100 with 120
            // bytes read trims the stream to 100.
            if (stream.Length != Size && Size > 0)
            {
                stream.SetLength(Size);
            }

            return stream;
        }

        public long Size
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }
    }
}
