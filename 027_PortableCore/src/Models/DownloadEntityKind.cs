namespace Portable.Core.Models
{
    /// <summary>
    /// Which kind of item a download worker handles.
    /// </summary>
    public enum DownloadEntityKind
    {
        Unknown,
        Signature,
        License,
        Bundle,
        SoftwareKey,
        Cover
    }
}
