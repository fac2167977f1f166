/*
 * Asynchronous login and logout, plus a flag reporting current login status.
 */
using System.Threading.Tasks;

namespace Client.Core.Portable.Interfaces
{
    public interface ILoginService
    {
        Task Login(string userName, string password, bool rememberMe);

        bool IsLoggedIn { get; }

        Task Logout();
    }
}
