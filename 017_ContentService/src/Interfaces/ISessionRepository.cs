namespace ContentService.Interfaces
{
	using System.Threading.Tasks;
	using Portable.Entities;

	/// <summary>
	/// Stores sessions keyed by token.
	/// </summary>
	public interface ISessionRepository
	{
		/// <summary>
		/// Find session
		/// </summary>
		/// <param name="token"></param>
		/// <returns></returns>
		Task<SessionContext> Find(string token);

		Task Store(SessionContext context);

		/// <summary>
		/// Invalidates every session token that belongs to one profile.
		/// </summary>
		Task InvalidateProfileTokens(string profileId);
	}
}
