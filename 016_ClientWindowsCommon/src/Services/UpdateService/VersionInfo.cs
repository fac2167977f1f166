using System;

namespace Client.Windows.Common.Services.UpdateService
{
    /// <summary>
    /// A released version as the applications API lists it: number, installer address, release notes.
    /// </summary>
    public class VersionInfo : IReleaseVersionInfo
    {
        public VersionInfo(Version version, Uri downloadUrl, string releaseNotes)
        {
            Version = version;
            DownloadUrl = downloadUrl;
            ReleaseNotes = releaseNotes;
        }

        public Version Version { get; }

        public Uri DownloadUrl { get; }

        public string ReleaseNotes { get; }
    }
}
