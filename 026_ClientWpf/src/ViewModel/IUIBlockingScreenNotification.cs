using System.Threading;
using Prism.Interactivity.InteractionRequest;

namespace Client.Wpf.ViewModel
{
    /// <summary>
    /// This is the payload raised through UiBlockingRequest. Views listen to MessageChanged and
    /// CancelableChanged to refresh the blocking screen.
    /// </summary>
    public interface IUIBlockingScreenNotification : INotification
    {
        /// <summary>
        /// Произошло изменения сообщения в <see cref="Message"/> либо <see cref="IsCancelable"/> либо <see cref="Show"/>
        /// </summary>
        event System.EventHandler MessageChanged;
        /// <summary>
        /// Произошло изменение состояния доступноси кнопки отмены <see cref="IUIBlockingScreenNotification.IsCancelable"/>
        /// </summary>
        event System.EventHandler CancelableChanged; 
        bool Show { get; }

        string Message { get; }

        /// <summary>
        /// The blocked operation should observe this token; Cancel sets the cancelled state.
        /// </summary>
        CancellationToken CancellationToken { get; }

        bool IsCancelable { get; }

        string CancelableButtonText { get; }

        /// <summary>
        /// Устанавливает состояние отмены
        /// </summary>
        void Cancel(); 

        void SetMessage(string message);

        void SetCancelable(bool cancelable);
    }
}
