using System.IO;
using System.Threading.Tasks;

namespace ContentService.Interfaces
{
    /// <summary>
    /// Интерфейс для доступа к струтктуре файлов обновлений.
    /// </summary>
    public interface IBundleReader
    {
        /// <summary>
        /// Возвращает список всех файлов в обособления.
        /// </summary>
        /// <returns> Список файлов в обновлении.</returns>
        Task<string[]> GetFilesList();

        /// <summary>
        /// Возвращает данные обновления.
        /// </summary>
        /// <returns> Поток с json данными.</returns>
        Task<Stream> GetBundleInfo();

        /// <summary>
        /// Возвращает данные оповновления для определнного файла. 
        /// </summary>
        /// <param name="pathToFile"> Путь от коренея обновленя к описываемому файлу.</param>
        /// <returns>Поток с json данными.</returns>
        Task<Stream> GetFileInfo(string pathToFile);

        /// <summary>
        /// Возвращает поток с содержимым определенного файла в обновлении.
        /// </summary>
        /// <param name="pathToFile">  Путь от коренея обновленя к описываемому файлу.</param>
        /// <returns> Поток к содержимому файла. </returns>
        Task<Stream> GetFileStream(string pathToFile);

        /// <summary>
        /// Возвращает размер файла
        /// </summary>
        /// <param name="pathToFile">Путь от коренея обновленя к описываемому файлу.</param>
        Task<long> GetFileLength(string pathToFile);

        /// <summary>
        /// Закрывает все потоки и все открытые файлы.
        /// </summary>
        Task Close();
    }
}
