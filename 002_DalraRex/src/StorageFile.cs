/*
 * Describes a stored file with its metadata, checksum, torrent data, download links and
 * availability state, for Newtonsoft JSON.
 */
using System;
using Newtonsoft.Json;

namespace DalraRex
{
	public class StorageFile : ObbetroEntity
	{
		/// <summary>
		/// Availability and byte count arrive as strings and are kept unparsed, as is Size below.
		/// </summary>
		public class FileState
		{
			[JsonProperty("available")]
			public string Available { get; set; }

			[JsonProperty("availableBytes")]
			public string AvailableBytes { get; set; }
		}

		/// <summary>
		/// Id reads and writes ResourceId, so both names share one value, and the inherited
		/// equality and hash follow resourceId.
		/// </summary>
		public override string Id 
		{
			get { return ResourceId; }
			set { ResourceId = value;}
		}

		[JsonProperty("resourceId")]
		public string ResourceId { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("path")]
		public string Path { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		[JsonProperty("size")]
		public string Size { get; set; }

		[JsonProperty("owner")]
		public Account Owner { get; set; }

        [JsonProperty("checksum")]
        public string CRC32 { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("torrent")]
        public string TorrentBase64 { get; set; }

        [JsonProperty("state")]
	    public FileState State { get; set; }

        [JsonProperty("downloadLink")]
        public string DownloadLink { get; set; }

        [JsonProperty("torrentDownloadLink")]
        public string TorrentDownloadLink { get; set; }
    }
}
