/*
 * Records one use of a catalog file between two dates; the catalog is kept as a bare id string,
 * not as a nested Catalog object.
 */
using System;
using Newtonsoft.Json;

namespace DalraRex
{
  public class CatalogUsageLog
  {
    [JsonProperty("beginDate")] public DateTime BeginDate { get; set; }

    [JsonProperty("endDate")] public DateTime EndDate { get; set; }

    [JsonProperty("version")] public string Version { get; set; }

    [JsonProperty("filePath")] public string FilePath { get; set; }

    [JsonProperty("catalog")] public string CatalogId { get; set; }

    [JsonProperty("cliendId")] public string ClientId { get; set; }
  }
}
