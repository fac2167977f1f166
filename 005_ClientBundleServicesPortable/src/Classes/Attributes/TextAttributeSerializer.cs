/*
 * Stores attributes as one name=value line per entry in UTF-8 and reads them back; every value
 * returns as a string, so type information is lost.
 */
using System.Linq;
using System.Text;
using Client.BundleServices.Portable.Interfaces;

namespace Client.BundleServices.Portable.Classes.Attributes
{
    public interface ITextAttributeSerializer : IAttributeSerializer
    {
    }

    public class TextAttributeSerializer : ITextAttributeSerializer
    {
        public byte[] Serialize(IAttributeDictionary attributes)
        {
            var text = attributes.GetNames().Aggregate(string.Empty, (str, name) => str += $"{name}={attributes[name]}\n");

            var encoding = new UTF8Encoding();
            var bytes = encoding.GetBytes(text);

            return bytes;
        }

        public IAttributeDictionary Deserialize(byte[] data)
        {
            var encoding = new UTF8Encoding();
            var str = encoding.GetString(data, 0, data.Length);

            IAttributeDictionary attributes = new AttributeDictionary();

            var pairs = str.Split('\n');

            // Stopping at Length - 1 skips the empty part after the final newline: a=1\nb=x=y\n
            // splits into three parts and yields a=1 and b=x=y.
            for (var i = 0; i < pairs.Length - 1; i++)
            {
                // The limit of 2 splits at the first '=' only, so values may contain '='; a line
                // without '=' leaves one element and kv[1] throws.
                var kv = pairs[i].Split(new[] { '=' }, 2);

                var name = kv[0];
                var value = kv[1];

                attributes[name] = value;
            }

            return attributes;
        }
    }
}
