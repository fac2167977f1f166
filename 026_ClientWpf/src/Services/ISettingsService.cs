using System;

namespace Client.Wpf.Services
{
    /// <summary>
    /// Интерфейс настроек
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// Each property has a setter; SettingsChanged is where listeners learn of changes.
        /// </summary>
        bool AlwaysShowSecondWindow { get; set; }

        /// <summary>
        /// Текущая локаль интерфейса (RegionInfo)
        /// </summary>
        string ApplicationCurrentLocale { get; set; }

        /// <summary>
        /// Автоматически проверять наличие обновления в процессе запуска программы
        /// </summary>
        bool AutoCheckForUpdates { get; set; }

        /// <summary>
        /// ViewStateHelper.SetAutoDetectSlateMode(false) forces the "Docked" state on registered
        /// views.
        /// </summary>
        bool AutoDetectSlateMode { get; set; }

        bool ConnectionCheckEnabled { get; set; }

        /// <summary>
        /// Использовать сервер кеширования для доступа к контенту
        /// </summary>
        bool CachingServerEnabled { get; set; }

        /// <summary>
        /// Адрес сервера кеширования
        /// </summary>
        string CachingServerAddress { get; set; }

        /// <summary>
        /// Порт сервера кеширования
        /// </summary>
        int CachingServerPort { get; set; }

        bool IsInSlateMode { get; set; }
        bool ReadOnlyMode { get; set; }

        /// <summary>
        /// Возвращает истину, если пользователем был установлен режим Slate-mode
        /// </summary>
        bool AutoDetectSlateModeChangedByUser { get; }

        event EventHandler<SettingsChangedEventArgs> SettingsChanged;

        /// <summary>
        /// ForceSave is declared apart from the property setters, so callers use it to request an
        /// immediate save.
        /// </summary>
        void ForceSave();
    }
}
