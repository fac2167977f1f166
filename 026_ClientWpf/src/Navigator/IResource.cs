using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Client.Wpf.ViewModel;
using Client.Wpf.ViewModels;

namespace Client.Wpf.Navigator
{
    /// <summary>
    ///  Определяет интерфейс ресурса
    /// </summary>
    public interface IResource
    {
        /// <summary>
        /// Возвращает адрес ресурса
        /// </summary>
        Uri Uri { get; }

        string Title { get; }

        /// <summary>
        /// This is state reported alongside the awaitable Load, Suspend and Resume calls.
        /// </summary>
        bool IsLoaded { get; }

        bool IsSuspend { get; }

        bool IsPresentationSupport { get; }

        bool IsUseless { get; }

        bool HasMediaOverlay { get; }

        string Owner { get; }

        /// <summary>
        /// Загружает данные ресурса
        /// </summary>
        /// <param name="refresh">Выполнить повторную загрузку</param>
        Task Load(bool refresh = false);

        /// <summary>
        /// Загружает сопутствующий материал ресурса (Презентацию, например)
        /// </summary>
        /// <returns></returns>
        Task LoadPresentation();

        /// <summary>
        /// Очищает представление
        /// </summary>
        Task Clear();

        /// <summary>
        /// Close is separate from Clear and ClosePresentation; the Closed event carries
        /// ResourceClosedEventArgs.
        /// </summary>
        Task Close();

        /// <summary>
        /// Закрывает сопутствующий материал ресурса (Презентацию, например)
        /// </summary>
        Task ClosePresentation();

        /// <summary>
        /// Отключает у презентации
        /// </summary>
        /// <returns></returns>
        Task Suspend();

        /// <summary>
        /// Восстанавливает работу презентации
        /// </summary>
        /// <returns></returns>
        Task Resume();

        /// <summary>
        /// Возвращает объект представления (то, что выводить на View)
        /// </summary>
        object Content { get; }

        /// <summary>
        /// Объект представления для панели инструментов
        /// </summary>
        object ToolBarContent { get; }

        /// <summary>
        /// These SuppressMessage attributes only silence the analyzer; they do not change the Task
        /// return type.
        /// </summary>
        [SuppressMessage("ReSharper", "ReturnTypeCanBeEnumerable.Global")]
        Task ExecuteMediaOverlay();

        [SuppressMessage("ReSharper", "ReturnTypeCanBeEnumerable.Global")]
        Task StopMediaOverlay();

        bool IsMediaOverlayActive { get; }

        /// <summary>
        /// Handlers receive UriChangedEventArgs with the raising resource as Sender and IsRedirect
        /// marking redirects.
        /// </summary>
        event EventHandler<UriChangedEventArgs> UriChanged;

        event EventHandler<ResourceClosedEventArgs> Closed;
    }
}
