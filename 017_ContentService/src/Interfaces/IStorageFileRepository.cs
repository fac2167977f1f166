/*
 * Stores storage file items and adds removal by id.
 */
namespace ContentService.Interfaces
{
	using System.Threading.Tasks;
	using Portable.Entities;

	public interface IStorageFileRepository : IRepository<StorageFileItem>
	{
		Task Remove(string id);
	}
}
