using System.Threading.Tasks;
using ContentService.Portable.Entities;

namespace ContentService.Interfaces
{
    /// <summary>
    /// Представляет методы для работы с координатором поставщиков источников данных.
    /// </summary>
    internal interface IDataProviderCoordinator
    {
        /// <summary>
        /// Возвращает провайдер для всех профилей.
        /// </summary>
        /// <returns>Провайдер для всех профилей</returns>
        IDataProvider All { get; }

        /// <summary>
        /// Возвращает провайдер для указанного профиля.
        /// </summary>
        /// <param name="profile">Профиль</param>
        /// <returns>Провайдер для указанного профиля</returns>
        Task<IDataProvider> GetOwnedBy(ProfileItem profile);
    }
}
