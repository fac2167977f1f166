/*
 * Declares internal storage for downloadable resources addressed by ResourceRef. It covers
 * existence and CRC32 checksum checks, reading a resource as a stream, bytes or native path,
 * torrent path lookup, and raw file writes.
 */
namespace ContentService.Interfaces
{
	using System.IO;
	using System.Threading.Tasks;
	using DalraRex;
	using ContentService.Portable.Entities;

	using PathEntry = ContentService.Portable.Entities.StorageFileItem;
	using ContentService.Service.Workers;

	internal interface IResourceStorage
	{
		Task<bool> IsExists(ResourceRef resource);

		Task<ChecksumResult> IsChecksumValid(ResourceRef resourceRef, string crc32);

		Task<Stream> GetResourceStream(ResourceRef resource);

		Task<string> GetResourceNativePath(ResourceRef resource);

		/// <summary>
		/// Links a worker to a storage file entry, while GetResourceWorker finds the worker again
		/// by ResourceRef.
		/// </summary>
		Task SetResourceWorker(PathEntry item, IDownloadWorker worker);

		Task<IDownloadWorker> GetResourceWorker(ResourceRef resource);

		Task<byte[]> GetResourceData(ResourceRef resource);

		Task<string> GetResourceTorrentPath(ResourceRef resource);

		Task WriteFile(string path, byte[] data);
	}
}
