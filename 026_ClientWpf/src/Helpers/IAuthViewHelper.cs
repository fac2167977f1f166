using Client.Wpf.Services;

namespace Client.Wpf.Helpers
{
    #region Данные для UI-компонентов

    /// <summary>
    /// Данные интерфейса авторизации
    /// </summary>
    public interface IAuthViewHelper
    {
        /// <summary>
        /// Имя текущего пользователя
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// Признак, что пользователь выполнил вход в систему
        /// </summary>
        bool IsAuthorized { get; }
    }

    #endregion
}
