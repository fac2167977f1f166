/*
 * Declares the contract for application-wide services: reading the current culture and the
 * application's name and version, switching cultures with a change event, and asynchronous
 * restart, close and update calls that each report success as a bool.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Client.Windows.Common.Services {
    public interface IApplicationService {
        CultureInfo CurrentCulture { get; }
        CultureInfo CurrentCultureUi { get; }
        Version ApplicationVersion { get; }
        string ApplicationName { get; }
        event CurrentCultureChangedEventHandler CurrentCultureChanged;
        /// <summary>
        /// Takes separate cultures for formatting and for UI text, matching the two culture
        /// properties.
        /// </summary>
        void ChangeCulture(CultureInfo cultureInfo, CultureInfo cultureInfoUi);
        Task<bool> RestartAsync(bool force, CancellationToken cancellationToken);
        Task<bool> CloseAsync(bool force, CancellationToken cancellationToken);
        Task<bool> StartApplicationUpdateAsync(string installerPath, CancellationToken cancellationToken);

        void SetCurrentApplicationCloseManager(IApplicationCloseManager applicationCloseManager);
    }
}
