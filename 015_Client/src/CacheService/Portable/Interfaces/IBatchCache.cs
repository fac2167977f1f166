/*
 * Cache with batch claiming: records taken under a batch id are later either deleted after success
 * or returned. It also offers single and bulk saves and a count.
 */
using System.Collections.Generic;

namespace Client.CacheService.Portable.Interfaces
{
	public interface IBatchCache<T>
	{
		void DeleteBatch(string batchId);
		void ReturnBatch(string batchId);

		IEnumerable<T> GetBatch(string batchId, int count);
		void SaveBatch(IEnumerable<T> records);

		void Save(T record);
		long GetCount();
	}
}
