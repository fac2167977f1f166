/*
 * Result of one update check: whether a version newer than the running application was found, and
 * its release info.
 */
using System;
using System.Globalization;

namespace Client.Windows.Common.Services
{
    public class CheckForUpdateComplitedEventArgs : EventArgs
    {
        private readonly bool _found;
        private readonly IReleaseVersionInfo _newVersion;

        public CheckForUpdateComplitedEventArgs(bool found, IReleaseVersionInfo newVersion, CultureInfo currentCultureInfo)
        {
            _found = found;
            _newVersion = newVersion;
        }

        /// <summary>
        /// True only when the checker found a strictly newer version; NewVersion is then non-null,
        /// otherwise null.
        /// </summary>
        public bool Found
        {
            get { return _found; }
        }

        public IReleaseVersionInfo NewVersion
        {
            get { return _newVersion; }
        }
    }
}
