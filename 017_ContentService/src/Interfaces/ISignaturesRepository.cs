/*
 * Stores signature items and finds those belonging to a bundle id.
 */
namespace ContentService.Interfaces
{
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using Portable.Entities;

	public interface ISignaturesRepository : IRepository<SignatureItem>
	{
		Task<IEnumerable<SignatureItem>> FindByBundle(string bundleId);
	}
}
