/*
 * Turns a '/'-separated configuration string into a concrete bundle. The first part chooses the
 * storage format, and the other two name the data-encoder factory and the attribute packager to
 * wire in. One shared BundleFactory instance is created lazily on the first request.
 */
using Pelteno.ContainerManager.Bundles.Exceptions;
using Pelteno.ContainerManager.DataEncoders;
using Pelteno.ContainerManager.KeySources;
using Pelteno.ContainerManager.Packagers;

namespace Pelteno.ContainerManager.Bundles
{
    public class BundleFactory
    {
        private AttributePackagersFactory _attributePackagersFactory;
        private static BundleFactory _factory;


        /// <summary>
        /// Created on the first call and returned unchanged on later calls.
        /// </summary>
        public static BundleFactory GetInstance()
        {
            return _factory ??
                   (_factory = new BundleFactory {_attributePackagersFactory = new AttributePackagersFactory()});
        }


        public Bundle createBundle(string bundleConfiguration, bool isLocal = false, KeySource keySource = null)
        {
            // The first three parts are the bundle type, the data-encoding name and the
            // attribute-encoding name. "zip/AES" has only two parts and throws, while any fourth
            // part is ignored.
            string[] configs = bundleConfiguration.Split('/');
            if (configs.Length < 3)
                throw new NoSuchBundleException();

            string bundleType = configs[0];
            string dataEncodingAlgo = configs[1];
            string attributeEncodingAlgo = configs[2];

            // Only stores the name, so an unknown data-encoding name is not reported until an
            // encoder or decoder is requested.
            DataEncodersFactory dataEncodersFactory = DataEncodersFactory.getInstance(dataEncodingAlgo);
            AttributePackager attributePackager = AttributePackagersFactory.createAttributesPackager(attributeEncodingAlgo);

            // The type match ignores case, so "zip" and "Zip" both pick ZipBundle. Any type other
            // than ZIP or PELTENO throws NoSuchBundleException.
            if (bundleType.ToUpper().Equals("ZIP"))
            {
                return new ZipBundle(dataEncodersFactory, attributePackager, isLocal, keySource);
            }
            if (bundleType.ToUpper().Equals("PELTENO"))
            {
                return new PELTENO.PeltenoBundle(dataEncodersFactory, attributePackager, isLocal, keySource);
            }

            throw new NoSuchBundleException();
        }
    }
}
