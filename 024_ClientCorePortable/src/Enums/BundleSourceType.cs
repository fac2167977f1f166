namespace Client.Core.Portable.Enums
{
    /// <summary>
    /// LocalPelteno corresponds to files with the ".pelteno" extension.
    /// </summary>
    public enum BundleSourceType
    {
        None,

        LocalZip,
        
        LocalPelteno,

        Service
    }
}
