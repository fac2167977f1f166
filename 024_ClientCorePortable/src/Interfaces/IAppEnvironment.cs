/*
 * Contract for locating app files under a directory and loading settings and state from them.
 */
namespace Client.Core.Portable.Interfaces
{
    public interface IAppEnvironment
    {
        string AppDirectoryPath { get; set; }

        string SettingsFilePath { get; }

        string StateFilePath { get; }

        bool IsReady { get; }

        IAppState GetState();

        IAppSettings GetSettings();

        string MapPath(string path);
    }
}
