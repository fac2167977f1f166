/*
 * Content file with a size and title; BundleFile uses Size to trim or extend what Read returns.
 */
using Client.ContentServices.Portable.Interfaces;

namespace Client.BundleServices.Portable.Interfaces
{
    public interface IBundleFile : IContentFile
    {
        long Size
        {
            get; set;
        }

        string Title
        {
            get; set;
        }
    }
}
