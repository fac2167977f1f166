/*
 * Declares the lease store. On top of the generic get, find and store, it adds lookups by grant
 * state and catalog, a bulk reset per account, deny-all, license lookup, and add, remove and
 * change events.
 */
namespace ContentService.Interfaces
{
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using Portable.Entities;

	public interface ILeasesRepository : IRepository<LeaseItem>
	{
		event System.EventHandler<LeaseEventArgs> LeaseAdded;

		event System.EventHandler<LeaseEventArgs> LeaseRemoved;

		event System.EventHandler<LeaseChangedEventArgs> LeaseChanged;

		/// <summary>
		/// This has the same signature as the inherited GetAll, so one public implementation
		/// satisfies both.
		/// </summary>
		Task<IEnumerable<LeaseItem>> GetAll();

		Task<IEnumerable<LeaseItem>> FindGranted();

		Task<IEnumerable<LeaseItem>> FindLeasesOf(string catalogId);

		Task ResetFrom(string accountId, IEnumerable<LeaseItem> source);

		Task<LeaseLicenseItem> GetLicenseItem(string leaseId, string keyNumber);

		Task DenyAll();
	}
}
