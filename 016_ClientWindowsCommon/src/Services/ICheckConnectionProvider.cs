using System.Threading.Tasks;

namespace Client.Windows.Common.Services
{
    /// <summary>
    /// Tells whether the content service and the web can be reached.
    /// </summary>
    public interface ICheckConnectionProvider
    {
        Task<bool> CheckConnectionToService();

        Task<bool> CheckConnectionToWeb();
    }
}
