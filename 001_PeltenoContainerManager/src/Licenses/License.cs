/*
 * Abstract base of licence handlers: subclasses open, close and delete one file and read or write
 * its properties. They do so using the encoder factory, attribute packager and key source given at
 * construction.
 */
using Pelteno.ContainerManager.AttributeSets;
using Pelteno.ContainerManager.DataEncoders;
using Pelteno.ContainerManager.KeySources;
using Pelteno.ContainerManager.Packagers;

namespace Pelteno.ContainerManager.Licenses
{
    public abstract class License
    {
        /// <summary>
        /// Protected so subclasses use these collaborators directly.
        /// </summary>
        protected DataEncodersFactory dataEncodersFactory;
        protected AttributePackager attributePackager;
        protected KeySource keySource;

        protected License(DataEncodersFactory dataEncodersFactory, AttributePackager attributePackager, KeySource keySource)
        {
            this.dataEncodersFactory = dataEncodersFactory;
            this.attributePackager = attributePackager;
            this.keySource = keySource;
        }

        public abstract string getName();

        public abstract void open(string file);

        public abstract void close();

        public abstract void delete();

        public abstract AttributeSet setProperties(AttributeSet properties);

        public abstract AttributeSet getProperties(AttributeSet properties);
    }
}
