/*
 * Stores a list of posts as JSON, in one file for each site address and login, under the local
 * application data folder. The constructor fixes the file path once. GetCachedPosts reads and
 * deserializes the file, SetCachedPosts overwrites it, and ClearCachedPosts writes an empty list.
 * Each access opens the file with FileShare.None, so an overlapping open of the same path throws
 * instead of interleaving.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Portable.Core.Models.Social;

namespace Client.Wpf.Helpers
{
    /// <summary>
    /// Кеширование и получение кеша записей сообщений
    /// </summary>
    public class ResourcePostsCache : IPostsCache
    {
        private readonly string _filePath;

        /// <summary>
        /// Создает класс для работы с кешем сообщений для сайта на который указывает uri и логина пользователя login
        /// </summary>
        public ResourcePostsCache(Uri uri, string login)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");
            if (login == null)
                throw new ArgumentNullException("login");
            // The login is escaped with Uri.EscapeDataString so characters such as slashes cannot
            // create nested folders; the folder is created if missing.
            var catalog = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PeltenoPosts"),
            Uri.EscapeDataString(login));
            if (!Directory.Exists(catalog))
                Directory.CreateDirectory(catalog);
            // The file name is the Base64 of the URI text with '/' replaced by '_', because '/'
            // would act as a path separator.
            _filePath = Path.Combine(catalog, Convert.ToBase64String(Encoding.UTF8.GetBytes(uri.ToString())).Replace('/', '_'));
        }

        /// <summary>
        /// Возвращает закешированные записи
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<Post>> GetCachedPosts()
        {
            using (var fs = GetFileStream(false))
            using (var bs = new BufferedStream(fs))
            using (var reader = new StreamReader(bs))
            {
                var json = await reader.ReadToEndAsync();
                try
                {
                    // An empty file, which the first read creates, and malformed JSON both yield
                    // an empty list.
                    return string.IsNullOrEmpty(json) ? new List<Post>() : JsonConvert.DeserializeObject<List<Post>>(json);
                }
                catch (Exception)
                {
                    return new List<Post>();
                }
            }
        }

        /// <summary>
        /// Кеширует записи
        /// </summary>
        /// <param name="posts">Записи</param>
        /// <returns></returns>
        public async Task SetCachedPosts(IEnumerable<Post> posts)
        {
            using (var fs = GetFileStream(true))
            using (var bs = new BufferedStream(fs))
            using (var writer = new StreamWriter(bs))
            {
                var json = JsonConvert.SerializeObject(posts);
                await writer.WriteAsync(json);
            }
        }

        /// <summary>
        /// Очищает кеш записей
        /// </summary>
        /// <returns></returns>
        public async Task ClearCachedPosts()
        {
            await SetCachedPosts(new List<Post>());
        }

        private FileStream GetFileStream(bool write)
        {
            // Writes use Create to truncate old content; reads use OpenOrCreate so a missing file
            // reads as empty instead of throwing.
            return new FileStream(_filePath, write ? FileMode.Create : FileMode.OpenOrCreate,
                write ? FileAccess.Write : FileAccess.Read, FileShare.None);
        }
    }
}
