/*
 * Declares plain data carriers used around bundle initialization: event arguments carrying a
 * bundle or a catalog id, a pairing of a bundle with its key source, and a struct that gathers the
 * license, signature, bundle and device key.
 */
using System;
using DalraRex;
using Portable.Core.Models;
using Client.DataProviders.Portable;
using Pelteno.ContainerManager.KeySources;

namespace Client.Windows.Common.DataProviders
{
    public class BundleInitEventArgs : EventArgs
    {
        public Bundle Bundle { get; set; }
    }

    public class BundleUpdatedEventArgs : EventArgs
    {
        public string CatalogId { get; set; }
    }

    public class InitializedBundle
    {
        public InitializedBundle(Bundle bundle, KeySource keySource)
        {
            Bundle = bundle;
            KeySource = keySource;
        }

        /// <summary>
        /// Reads through Bundle, so it throws when the instance was built with a null bundle.
        /// </summary>
        public string Id => Bundle.Id;
        public Bundle Bundle { get; private set; }
        public KeySource KeySource { get; private set; }
    }

    public struct BundleInitializationArtifacts
    {
        public LicenseInfo License { get; set; }

        public SignatureInfo Signature { get; set; }

        public Bundle Bundle { get; set; }

        public SoftwareKey DeviceKey { get; set; }

        /// <summary>
        /// True only when all four artifacts are set. The default value returned by UnknownBundle
        /// has every property null and so fails this check.
        /// </summary>
        public bool IsCompleteness => License != null && Signature != null && Bundle != null && DeviceKey != null;

        internal static BundleInitializationArtifacts UnknownBundle() => default(BundleInitializationArtifacts);
    }
}
