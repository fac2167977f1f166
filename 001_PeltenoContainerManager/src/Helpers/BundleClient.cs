using Pelteno.ContainerManager.AttributeSets;
using Pelteno.ContainerManager.Bundles;
using Pelteno.ContainerManager.Structures;

namespace Pelteno.ContainerManager.Helpers
{
    /// <summary>
    /// Files of a loaded bundle by name; the main file is named by the bundle property "main_file".
    /// </summary>
    public class BundleClient
    {
        private readonly Bundle _bundle;

        public BundleClient(Bundle bundle)
        {
            _bundle = bundle;
        }

        public BundleFile MainFile
        {
            get { return this[_bundle.getBundleProperties(new MemAttributeSet()).getStringAttribute("main_file")]; }
        }

        public BundleFile this[string name]
        {
            get { return new BundleFile(_bundle, name); }
        }
    }
}
