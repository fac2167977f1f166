/*
 * Defines user-facing messaging: a blocking overlay whose result handle allows message and cancel
 * updates, transient notifications, an input prompt, a message dialog and a print dialog factory.
 */
using System.Threading.Tasks;
using System;

namespace Client.Windows.Common.Services
{
    public interface IUserMessageService
    {
        #region public methods

        Task<IUiBlockResult> ShowUiBlock(string title, string message,
            string cancelButtonText);

        Task HideUiBlock();

        /// <summary>
        /// imageUri defaults to null and timeout defaults to -1 when they are omitted.
        /// </summary>
        void ShowSimpleUserNotification(string text, Uri imageUri = null, int timeout = -1);

        void HideSimpleUserNotification();

        Task<string> InputBox(string title, string message, string defaultText, string textHint, string acceptButtonText,
            string cancelButtonText);


        Task ShowMessageAsync(string title, string message);
            IPrintCallback GetPrintDialog(string documentName);
        
        #endregion
    }
}
