/*
 * Supplies the token and account for one fixed account id by looking up its profile again on every
 * property read. Each read blocks on the repository task and throws InvalidOperationException when
 * no profile exists.
 */
using System;
using DalraRex;
using PelmeMex.Interfaces;
using ContentService.Interfaces;
using ContentService.Portable.Entities;

namespace ContentService.Service
{
    internal class AuthDataProvider : IAuthDataProvider
    {
        private readonly IProfilesRepository _profiles;
        private readonly string _accountId;
        
        public AuthDataProvider(IProfilesRepository profiles, string accountId)
        {
            _profiles = profiles;
            _accountId = accountId;
        }

        private ProfileItem GetProfile()
        {
            // .Result waits synchronously, and a faulted lookup surfaces as an AggregateException.
            var res = _profiles.Find(_accountId).Result;
            if (res == null)
            {
                throw new InvalidOperationException("AuthDataSource: profile not found!");
            }

            return res;
        }

        public AccessToken Token
        {
            get { return GetProfile().ObbetroToken; }
        }
        
        public Account Account 
        {
            get { return GetProfile().AccountId; }
        }
    }
}
