using System.Threading;
using System.Threading.Tasks;

namespace Client.Windows.Common.Services
{
    /// <summary>
    /// Closes the application (the shell sets it through SetCurrentApplicationCloseManager).
    /// </summary>
    public interface IApplicationCloseManager
    {
        Task<bool> ApplicationCloseAsync(bool force, CancellationToken cancellationToken);
    }
}
