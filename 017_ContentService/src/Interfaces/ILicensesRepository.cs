/*
 * Stores lease license items and checks whether one exists for a lease id and key number.
 */
namespace ContentService.Interfaces
{
	using System.Threading.Tasks;
	using Portable.Entities;

	public interface ILicensesRepository : IRepository<LeaseLicenseItem>
	{
		Task<bool> IsExistFor(string leaseId, string keyNumber);
	}
}
