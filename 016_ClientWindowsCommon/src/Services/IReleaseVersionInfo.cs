/*
 * Describes a release by its version number and its release notes text.
 */
using System;

namespace Client.Windows.Common.Services
{
    public interface IReleaseVersionInfo
    {
        #region public properties

        Version Version { get; }

        string ReleaseNotes { get; }

        #endregion
    }
}
