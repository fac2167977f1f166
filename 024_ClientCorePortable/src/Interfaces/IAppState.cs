/*
 * Session state contract: user name, access token, collection cache flag and refresh time, with
 * persistence through Save.
 */
using System;
using DalraRex;

namespace Client.Core.Portable.Interfaces
{
    public interface IAppState
    {
        bool IsUserAuthorized { get; }

        string CurrentUserName { get; set; }

        AccessToken Token { get; set; }

        bool IsCollectionCached { get; set; }

        DateTime LastCollectionRefresh { get; set; }

        void Save();
    }
}
