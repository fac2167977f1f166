/*
 * Writes each attribute as one text line and reads lines back by splitting at the first '='.
 */
using System.Text;
using Pelteno.ContainerManager.AttributeSets;

namespace Pelteno.ContainerManager.Packagers
{
    /// <summary>
    /// UTF-8 "name=value" lines, the form of 005 TextAttributeSerializer; every value comes back as a string.
    /// </summary>
    class RawAttributePackager : AttributePackager
    {
        public override byte[] pack(AttributeSet attributes)
        {
            var text = new StringBuilder();
            foreach (var name in attributes.getAttributeNames())
                text.Append(name).Append('=').Append(attributes.getAttribute(name)).Append('\n');
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        public override void unpack(byte[] data, AttributeSet attributes)
        {
            var lines = Encoding.UTF8.GetString(data).Split('\n');
            // Stops before the last piece, which is the empty text after the final newline.
            for (var i = 0; i < lines.Length - 1; i++)
            {
                // Split in two at the first '=', so "a=b=c" gives name "a" and value "b=c".
                var kv = lines[i].Split(new[] { '=' }, 2);
                attributes.setAttribute(kv[0], kv[1]);
            }
        }
    }
}
