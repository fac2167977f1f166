/*
 * Builds a content provider for a given URI scheme string.
 */
namespace Client.Core.Portable.Interfaces
{
    public interface IContentProviderFactory
    {
        IContentProvider Create(string uriScheme);
    }
}
