/*
 * Three-step state of content loading: none, loading, loaded.
 */
namespace Client.Core.Portable.Enums
{
    public enum ContentLoadingState
    {
        None,

        Loading,

        Loaded
    }
}
