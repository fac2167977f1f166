namespace Client.Core.Portable.Interfaces
{
    /// <summary>
    /// Provides content for one URI scheme.
    /// </summary>
    public interface IContentProvider
    {
    }
}
