/*
 * Records one span of content use: begin and end times, version, file path, catalog and client
 * identifiers, and a title, each under a fixed JSON key.
 */
using System;
using Newtonsoft.Json;

namespace Models.Portable
{
    public class ContentUsagePeriod
    {
        [JsonProperty("beginDate")]
        public DateTime BeginDate { get; set; }
        [JsonProperty("endDate")]
        public DateTime EndDate { get; set; }
        [JsonProperty("version")]
        public String Version { get; set; }
        [JsonProperty("filePath")]
        public String FilePath { get; set; }
        [JsonProperty("catalog")]
        public String CatalogId { get; set; }
        [JsonProperty("clientId")]
        public String ClientId { get; set; }
        [JsonProperty("title")]
        public String Title { get; set; }
        /// <summary>
        /// JsonIgnore keeps BatchId out of both written and read JSON, so it exists only in memory.
        /// </summary>
        [JsonIgnore]
        public String BatchId { get; set; }
    }
}
