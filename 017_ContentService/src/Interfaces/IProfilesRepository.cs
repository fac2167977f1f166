/*
 * Declares the profile store. It also validates and invalidates profiles through
 * IProfileValidator, creates profiles from an access token, client credentials and auth stub,
 * deactivates them by account id, and raises events on create, delete and change.
 */
namespace ContentService.Interfaces
{
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using DalraRex;
	using global::Portable.Core.Models;
	using Portable.Entities;

	public interface IProfilesRepository : IProfileValidator, 
										   IRepository<ProfileItem>
	{
		event System.EventHandler<ProfileEventArgs> OnProfileCreated;

		event System.EventHandler<ProfileEventArgs> OnProfileDeleted;

		event System.EventHandler<ProfileEventArgs> OnProfileChanged;

		Task<IEnumerable<ProfileItem>> GetAll();

		Task<ProfileItem> Create(string accountId, AccessToken token, string clientSecret, string clientId, AuthStub authStub, string userName);

		Task Deactivate(string accountId);

		Task<bool> IsExists(string accountId);
	}
}
