/*
 * Stores user profiles in an entity table and raises events when a profile is created, deleted or
 * changes its valid state. Create, Deactivate and the valid-state changes run one at a time under
 * a single-permit async lock, and each raises its event while the lock is still held. Find,
 * GetAll, Store and IsExists take no lock.
 */
using DalraRex;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;
using Portable.Core.Enums;
using Portable.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ContentService.Data
{
    internal class ProfilesRepository : IProfilesRepository
    {
        private readonly IEntityTable<ProfileItem> _table;

        /// <summary>
        /// Single-permit lock. SemaphoreSlim is not reentrant, so an event handler that awaits
        /// Create, Deactivate, Validate or Invalidate would wait forever.
        /// </summary>
        private SemaphoreSlim _rlock = new SemaphoreSlim( 1 );

        public event EventHandler<ProfileEventArgs> OnProfileCreated;

        public event EventHandler<ProfileEventArgs> OnProfileDeleted;

        public event EventHandler<ProfileEventArgs> OnProfileChanged;

        public ProfilesRepository(IDataContext dataContext)
        {
            _table = dataContext.GetProfilesTable();
        }
        
        public async Task<IEnumerable<ProfileItem>> GetAll()
        {
            return await _table.SelectAll();
        }

        public async Task<ProfileItem> Find( string id )
        {
            return await _table.Select( id );
        }

        /// <summary>
        /// Builds a new valid profile. HasPassword is true only when an auth stub of the
        /// user-password type is given; a null stub gives false.
        /// </summary>
        public async Task<ProfileItem> Create( string accountId, AccessToken token, string clientSecret, string clientId, AuthStub authStub, string userName )
        {
            await _rlock.WaitAsync();

            try
            {
                ProfileItem item = new ProfileItem
                {
                    AccountId = accountId,
                    ObbetroToken = token,
                    HasPassword = authStub != null && authStub.Type == AuthorizationType.UserPassword,
                    IsValid = true,
                    AuthStub = authStub,
                    ClientSecret = clientSecret,
                    ClientId = clientId,
                    UserName = userName
                };

                await _table.Insert( item, true );

                if ( OnProfileCreated != null )
                {
                    // Raised inside the lock, after the insert, so handlers see the stored
                    // profile.
                    OnProfileCreated(this, new ProfileEventArgs( item ));
                }

                return item;
            }
            finally
            {
                _rlock.Release();
            }
        }

        public async Task Deactivate( string id )
        {
            await _rlock.WaitAsync();

            try
            {
                ProfileItem target = await Find( id );
                // An unknown id is ignored silently and no event is raised.
                if ( target == null )
                {
                    return;
                }

                await _table.Remove( target.Id );

                if ( OnProfileDeleted != null )
                {
                    // The event carries the profile as it was read before removal.
                    OnProfileDeleted( this, new ProfileEventArgs( target ) );
                }
            }
            finally
            {
                _rlock.Release();
            }
        }

        public async Task Store(ProfileItem profile)
        {
            // Not locked, which lets SetValidState call it while holding the lock.
            await _table.Insert( profile, true );
        }

        public async Task Validate( string profileId )
        {
            await SetValidState( profileId, true );
        }

        public async Task Invalidate( string profileId )
        {
            await SetValidState( profileId, false );
        }

        private async Task SetValidState( string profileId, bool state )
        {
            await _rlock.WaitAsync();

            try
            {
                ProfileItem profile = await Find( profileId );
                if ( profile == null )
                {
                    return;
                }

                // Setting the state it already has does nothing, so OnProfileChanged fires only on
                // a real flip.
                if ( profile.IsValid == state )
                {
                    return;
                }

                profile.IsValid = state;
                await Store( profile );

                if ( OnProfileChanged != null )
                {
                    OnProfileChanged( this, new ProfileEventArgs( profile ) );
                }
            }
            finally
            {
                _rlock.Release();
            }
        }
        
        public async Task<bool> IsExists( string accountId )
        {
            // Passes the account id straight to the table's existence check.
            return await _table.IsExists(accountId);
        }
    }
}
