using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace Client.Wpf.Services
{
    /// <summary>
    /// Интерфейс авторизации пользователя
    /// </summary>
    public interface IAuthManagerService
    {
        /// <summary>
        /// Имя пользователя
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// Идентификатор аккаунта
        /// </summary>
        string AccountId { get; }

        /// <summary>
        /// Признак, был выполнен вход в систему
        /// </summary>
        bool IsAuthorized { get; }

        /// <summary>
        /// Признак, что есть сбереженные настройки аутентификации
        /// </summary>
        bool HaveStoredSessionToken { get; }

        /// <summary>
        /// This is exposed read-only; the interface gives no setter for it.
        /// </summary>
        string Token { get; }

        /// <summary>
        /// Событие, возникает после входа пользователя в систему
        /// </summary>
        event EventHandler<AuthLoginEventArgs> LoggedIn;

        /// <summary>
        /// Событие, возникает после того, как пользователь вышел из системы
        /// </summary>
        event EventHandler LoggedOut;

        /// <summary>
        /// Dispose is a plain member. The interface does not extend IDisposable, so a using block
        /// over an IAuthManagerService variable will not compile.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Метод восстановления сессии
        /// </summary>
        Task RestoreSessionAsync();

        /// <summary>
        /// Сохраняет данные для восстановления сессии. Вызывать при закрытии программы.
        /// </summary>
        void StoreSession();

        /// <summary>
        /// Выполняет выход пользователя из системы
        /// </summary>
        void Logout();
    }
}
