using System.Collections.Generic;
using System.Threading.Tasks;
using Portable.Core.Models.Social;

namespace Client.Wpf.Helpers
{
    /// <summary>
    /// Кеширование записей лент и получение кеша записей
    /// </summary>
    public interface IPostsCache
    {
        /// <summary>
        /// Возвращает кешированные записи
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<Post>> GetCachedPosts();

        /// <summary>
        /// Кеширует записи
        /// </summary>
        /// <param name="posts">Записи</param>
        /// <returns></returns>
        Task SetCachedPosts(IEnumerable<Post> posts);

        /// <summary>
        /// Очищает кеш
        /// </summary>
        /// <returns></returns>
        Task ClearCachedPosts();
    }
}
