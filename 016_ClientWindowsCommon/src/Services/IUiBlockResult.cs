/*
 * Lets code running under a UI block watch for cancellation and update the block's message and
 * whether it can be cancelled.
 */
using System.Threading;

namespace Client.Windows.Common.Services
{
    public interface IUiBlockResult
    {
        #region public properties

        CancellationToken CancellationToken { get; }

        #endregion

        #region public methods
        void SetMessage(string message);

        void SetCancelable(bool cancelable);
        #endregion
    }
}
