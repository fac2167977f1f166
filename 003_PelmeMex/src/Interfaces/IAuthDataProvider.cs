/*
 * Supplies the access token and account that authenticated calls need.
 */
using DalraRex;

namespace PelmeMex.Interfaces
{
    public interface IAuthDataProvider { 
        AccessToken Token { get; }
        Account Account { get; }
    }
}
