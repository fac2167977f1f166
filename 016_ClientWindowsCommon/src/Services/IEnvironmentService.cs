/*
 * Exposes a list of startup URIs, a method that parses command-line arguments, and an event that
 * carries system power-mode changes using the Microsoft.Win32 handler type.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using System;

namespace Client.Windows.Common.Services
{
    public interface IEnvironmentService
    {
        #region public properties

        IList<Uri> StartupUrls { get; }

        #endregion

        #region public methods

        void ParseCommandLine(IEnumerable<string> args);

        #endregion

        #region public events

        event PowerModeChangedEventHandler SystemPowerModeChanged;

        #endregion
    }
}
