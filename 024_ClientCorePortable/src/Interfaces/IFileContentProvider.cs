/*
 * Content provider combining stream reading and MIME lookup, exposing its file manager.
 */
namespace Client.Core.Portable.Interfaces
{
    public interface IFileContentProvider : IContentProvider, IContentReader, IMimeTypeProvider
    {
        IFileManager FileManager { get; }
    }
}
