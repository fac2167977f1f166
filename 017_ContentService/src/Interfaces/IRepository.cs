/*
 * Generic asynchronous store of IEntity items, looked up by string id.
 */
namespace ContentService.Interfaces
{
	using System.Threading.Tasks;
	using Portable.Interfaces;

	public interface IRepository<T> where T : IEntity
	{
		Task<System.Collections.Generic.IEnumerable<T>> GetAll();

		Task<T> Find(string id);

		Task Store(T item);
	}
}
