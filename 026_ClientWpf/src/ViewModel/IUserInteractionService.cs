/*
 * Extends IUserMessageService with Prism interaction requests for simple notifications and
 * UI-blocking screens, plus asynchronous dialogs and confirmations. The file dialogs return a path
 * string, and the confirmation and request methods return a bool answer. OpenFileInTheSystem is
 * the only synchronous operation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Client.Windows.Common.Services;
using Prism.Interactivity.InteractionRequest;

namespace Client.Wpf.ViewModel
{
    public interface IUserInteractionService : IUserMessageService
    {
        InteractionRequest<ISimpleUserNotification> SimpleNotificationRequest { get; }

        InteractionRequest<IUIBlockingScreenNotification> UiBlockingRequest { get; }

        Task<string> OpenFileDialogAsync(string title, string defaultPath, IDictionary<string, string> extensions );
        Task<string> SaveFileDialogAsync(string title, string defaultPath);
        Task<bool> RequestLeaseBinding(Uri leaseUri);
        Task<bool> Confirm(string title, string message);
        void OpenFileInTheSystem(string path);
        Task<bool> NotifyNewVersionAvailable(string version);
        Task<bool> ConfirmInstallNewVersion(string version);
        Task<bool> ConfirmShutdownForInstallNewVersion(string version);
        Task<bool> RequestProxyAuthorization(ProxyAuthorizationParameters par);
    }
}
