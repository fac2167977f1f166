using Client.Core.Portable.Interfaces;

namespace Client.DataProviders.Portable.Interfaces
{
    /// <summary>
    /// Reads content and its MIME type over HTTP.
    /// </summary>
    public interface IHttpContentProvider : IContentProvider, IContentReader, IMimeTypeProvider
    {
    }
}
