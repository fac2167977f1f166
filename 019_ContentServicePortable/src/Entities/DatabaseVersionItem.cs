/*
 * Holds one version number; Id always returns the fixed TypeId, so a table keyed by Id keeps at
 * most one such record.
 */
using DalraRex;
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;
using System;

namespace ContentService.Portable.Entities
{
    public class DatabaseVersionItem : IEntity
    {
        [JsonConstructor]
        public DatabaseVersionItem()
        {
        }

        public const string TypeId = "{FEE98216-55A4-4A25-B0E4-F7BC71518D48}";
        public string Id { get { return TypeId; } }

        public int Version { get; set; }
    }
}
