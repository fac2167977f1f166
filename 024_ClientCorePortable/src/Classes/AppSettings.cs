/*
 * Service settings with defaults, serving as both app and REST settings; SignalRUri is derived as
 * ServiceUri plus "/signalr", e.g. "X" gives "X/signalr".
 */
using Client.Core.Portable.Interfaces;
using Client.REST.Interfaces;

namespace Client.Core.Portable.Classes
{
    public class AppSettings : IAppSettings, IRestSettings
    {
        public string ServiceUri { get; set; }

        public string SignalRUri {
            get { return string.Format("{0}/signalr", ServiceUri); }
        }

        public bool UseCache { get; set; }

        public AppSettings()
        {
            ServiceUri = "https://api.store.example";
            UseCache = true;
        }
    }
}
