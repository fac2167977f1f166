/*
 * Contract for the service address, derived SignalR address and cache flag.
 */
namespace Client.Core.Portable.Interfaces
{
    public interface IAppSettings
    {
        string ServiceUri { get; set; }

        string SignalRUri { get; }

        bool UseCache { get; set; }
    }
}
