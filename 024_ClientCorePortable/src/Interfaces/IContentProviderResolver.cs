/*
 * Looks up the content provider that matches a URI scheme string.
 */
namespace Client.Core.Portable.Interfaces
{
    public interface IContentProviderResolver
    {
        IContentProvider Resolve(string uriScheme);
    }
}
