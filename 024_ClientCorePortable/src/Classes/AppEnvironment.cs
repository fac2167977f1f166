/*
 * Finds the settings and state files under an app directory and loads each one from JSON, writing
 * a default file the first time it is asked for. GetState and GetSettings follow the same steps:
 * turn the relative name into a full path with MapPath, check it through the injected
 * IFileManager, then either serialize a new default into the file or deserialize the file's text.
 * AppDirectoryPath must be set before either call. Nothing is cached, so every call reads or
 * writes the file again.
 */
using System.IO;
using Client.Core.Portable.Extensions;
using Client.Core.Portable.Interfaces;
using Newtonsoft.Json;

namespace Client.Core.Portable.Classes
{
    public class AppEnvironment : IAppEnvironment
    {
        readonly IFileManager _fileManager;

        public string SettingsFilePath { get; private set; }

        public string StateFilePath { get; private set; }

        public bool IsReady { get; protected set; }

        public string AppDirectoryPath { get; set; }

        public AppEnvironment(IFileManager fileManager)
        {
            _fileManager = fileManager;
            // Both names are relative and only become full paths in MapPath at load time, so
            // changing AppDirectoryPath later moves both files.
            SettingsFilePath = "Settings.json";
            StateFilePath = "State.json";
        }

        public IAppState GetState()
        {
            var stateFile = MapPath(StateFilePath);
            IAppState state;
            if (!_fileManager.Exists(stateFile))
            {
                state = new AppState(this, _fileManager);
                var json = JsonConvert.SerializeObject(state);
                _fileManager.WriteAllText(stateFile, json);
            }
            else
            {
                state = JsonConvert.DeserializeObject<AppState>(_fileManager.ReadAllText(stateFile));
            }
            
            return state;
        }

        public IAppSettings GetSettings()
        {
            var settingsFile = MapPath(SettingsFilePath);
            IAppSettings settings;
            if (!_fileManager.Exists(settingsFile))
            {
                settings = new AppSettings();
                var json = JsonConvert.SerializeObject(settings);
                _fileManager.WriteAllText(settingsFile, json);
            }
            else
            {
                settings = JsonConvert.DeserializeObject<AppSettings>(_fileManager.ReadAllText(settingsFile));
            }

            return settings;
        }

        /// <summary>
        /// Path.Combine throws while AppDirectoryPath is null, and returns path alone when path is
        /// rooted.
        /// </summary>
        public string MapPath(string path)
        {
            return Path.Combine(AppDirectoryPath, path);
        }
    }
}
