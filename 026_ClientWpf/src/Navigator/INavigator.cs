using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Client.Wpf.ViewModel;

namespace Client.Wpf.Navigator
{
    /// <summary>
    /// Определяет интерфейс взаимодействия с компонентом навигации по контенту
    /// </summary>
    public interface INavigator
    {
        /// <summary>
        /// История навигации
        /// </summary>
        IList<IResource> History { get; }

        /// <summary>
        /// Текущий контент
        /// </summary>
        IResource CurrentResource { get; }

        /// <summary>
        /// Выполняет навигацию к указанному ресурсу
        /// </summary>
        /// <param name="uri">С помошью прдставления запрашивается <see cref="IResource"/></param>
        /// <param name="target">Цель обработки запроса</param>
        Task GoTo(Uri uri, NavigationTarget target = NavigationTarget.Self);

        /// <summary>
        /// Выполняет навигацию к предыдущему ресурсу
        /// </summary>
        Task GoBack();

        /// <summary>
        /// Выполняет навигацию к следдующему ресурсу
        /// </summary>
        Task GoForward();

        /// <summary>
        /// Перезагружает текущий ресурс
        /// </summary>
        Task Reload();

        /// <summary>
        /// Возвращает истину, есть предыдущий за...
        /// </summary>
        bool CanGoBack { get; }

        /// <summary>
        /// Вовращает истину, есть следующий за...
        /// </summary>
        bool CanGoForward { get; }

        /// <summary>
        /// Запускает процесс ветвления "старого мира"
        /// </summary> 
        Task ForkHistory(Uri uri);


        /// <summary>
        /// Навигация в процессе выполнения
        /// </summary>
        bool IsNavigating { get; }
    }
}
