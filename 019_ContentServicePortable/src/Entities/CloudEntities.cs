/*
 * Pairs a stored file record with details of the entity it belongs to.
 */
using DalraRex;
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;
using Portable.Core.Models;

namespace ContentService.Portable.Entities
{
    public class DownloadEntityInfo
    {
        /// <summary>
        /// Shared instance with empty strings and Unknown kind, for files whose entity is not
        /// known.
        /// </summary>
        public static DownloadEntityInfo Unknown = new DownloadEntityInfo() { AccountId = string.Empty, Kind = DownloadEntityKind.Unknown, Title = string.Empty };
        public string AccountId { get; set; }
        public string Title { get; set; }
        public DownloadEntityKind Kind { get; set; }
    }


    public class StorageFileItem : StorageFile, IEntity
    {
        public DownloadEntityInfo EntityInfo {get;set;}
        
        public static StorageFileItem From(DownloadEntityInfo entity, StorageFile source)
        {
            // EntityInfo is set after the copy, since the JSON round trip cannot fill it.
            var target = Upcast<StorageFileItem>.From(source);
            target.EntityInfo = entity;
            return target;
        }
    }

}
