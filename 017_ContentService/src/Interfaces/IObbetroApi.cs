using System;
using System.Threading.Tasks;
using PelmeMex.Interfaces;
using ContentService.Portable.Entities;

namespace ContentService.Interfaces
{
    /// <summary>
    /// Интерфейс конструктора API
    /// </summary>
    public interface IObbetroApiProvider
    {
        /// <summary>
        /// Событие которое вызывается перед выполнением обращения к шлюзу авторизации.
        /// Полезно для проксирования. 
        /// Не забудтье потом выключить.
        /// </summary>
        event EventHandler OnBeforeConnect;

        /// <summary>
        /// Возвращает интерфейс аккаунта для профиля. 
        /// Он возвращает контекст аккаунта, если этот контекст еще не создан, то автоматически его создаст и авторизует клиента.
        /// </summary>
        /// <param name="profile">Профиль для входа в систему.</param>
        /// <param name="permitCached">Разрешить фоновую подмену экземпляра IObbetroClientApi 
        /// Если false, то всегда будет пробовать получить новый экземпляр IObbetroClientApi. Если происходит ошибка, то вернет null. 
        /// (не рекомендуется false, исключение для тестов)</param>
        /// <returns>Интерфейс IObbetroClientApi или null в случае ошибки.</returns>
        Task<IObbetroClientApi> GetClientApi(ProfileItem profile, bool permitCached = true);

        /// <summary>
        /// Возвращает интерфейс чата для указанного аккаунта.
        /// </summary>
        /// <returns>Интерфейс IObbetroChatApi или null в случае ошибки.</returns>
        Task<IObbetroChatApi> GetChatApi(string accountId);

        /// <summary>
        /// Создает и возвращает экземпляр API для получения публичной информации со шлюза.
        /// </summary>
        Task<IObbetroPublicApi> GetPublicApi();

        /// <summary>
        /// Возвращает интерфейс IObbetroAuthApi для сервиса.
        /// </summary>
        Task<IObbetroAuthApi> GetAuthApi();
    }

    /// <summary>
    /// Supplies login providers used to build new IObbetroClientApi instances per account.
    /// </summary>
    internal interface IAuthDataProvidersSource
    {
        /// <summary>
        /// Возвращает корректно настроенный провайдер логина для создания нового экземпляра IObbetroClientApi 
        /// </summary>
        IAuthDataProvider CreateProvider(string accountId);
    }
}
