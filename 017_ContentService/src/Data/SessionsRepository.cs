/*
 * Stores session contexts keyed by token and can drop every session of a profile in one call.
 */
using System.Threading.Tasks;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;

namespace ContentService.Data
{
    internal class SessionsRepository : ISessionRepository
    {
        private readonly IEntityTable<SessionContext> _sessions;

        public SessionsRepository(IDataContext dataContext)
        {
            _sessions = dataContext.GetSessionsTable();
        }
        
        public async Task<SessionContext> Find( string token )
        {
            SessionContext sessionContext = await _sessions.Select(token);

            return sessionContext;
        }

        public async Task Store( SessionContext context )
        {
            await _sessions.Insert( context, true );
        }

        public async Task InvalidateProfileTokens( string profileId )
        {
            // Removes every session whose ProfileId equals the given id. string.Equals also
            // matches a null ProfileId against a null argument.
            await _sessions.RemoveIf(sc => string.Equals(sc.ProfileId, profileId));
        }
    }
}
