/*
 * Declares a chat message model that exposes only a read-only identifier.
 */
namespace Client.Windows.Common.Services.ChatService
{

    public interface IChatMessageModel
    {
        #region public properties

        string Id { get; }

        #endregion
    }
}
