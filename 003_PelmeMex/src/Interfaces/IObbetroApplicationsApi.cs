/*
 * Fetches the list of versions published for an application id.
 */
using DalraRex;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelmeMex.Interfaces
{
    public interface IObbetroApplicationsApi {
        Task<IEnumerable<ApplicationVersion>> GetApplications(string appId);
    }
}
