/*
 * Declares profile management, implemented over REST by RestApiProfileProvider. It can list,
 * fetch, create with account credentials, and delete profiles. It can also trigger a profile
 * update or stop all downloads.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Portable.Core.Models;
using DalraRex;

namespace Client.DataProviders.Portable.Interfaces
{
    public interface IProfileProvider
    {
        Task<List<Profile>> Get();

        Task<Profile> Get(string id);

        Task<Profile> Create(string accountId, AccessToken obbetroToken, string clientSecret, string clientId, AuthStub authorizationInfo);

        Task Delete(string id);

        Task ForceUpdate(string id);

        Task StopAllDownload();
    }
}
