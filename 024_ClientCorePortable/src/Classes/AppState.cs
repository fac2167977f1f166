/*
 * Holds session data as settable properties: readiness, cache and login flags, user name, access
 * token and last refresh time. AppEnvironment stores it as JSON through Json.NET, whose defaults
 * skip private fields, so the environment and file manager are not written.
 */
using System;
using DalraRex;
using Client.Core.Portable.Interfaces;
using Newtonsoft.Json;

namespace Client.Core.Portable.Classes
{
    public class AppState : IAppState
    {
        readonly IAppEnvironment _environment;

        readonly IFileManager _fileManager;

        public AppState(IAppEnvironment environment, IFileManager fileManager)
        {
            _environment = environment;
            _fileManager = fileManager;
        }

        public bool IsEnvironmentReady { get; set; }

        public bool IsCollectionCached { get; set; }

        public bool IsUserLoggedIn { get; set; }

        public bool IsUserAuthorized { get; set; }

        public string CurrentUserName { get; set; }

        public AccessToken Token { get; set; }

        public DateTime LastCollectionRefresh { get; set; }

        public void Save()
        {
        }
    }
}
