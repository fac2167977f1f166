/*
 * Provides application-wide services. These cover the version and name read from the entry
 * assembly's file, the thread cultures captured at construction, culture switching with a change
 * event, and closing, restarting or handing over to an installer. Closing is delegated to an
 * IApplicationCloseManager, which must be supplied through SetCurrentApplicationCloseManager
 * before CloseAsync, RestartAsync or StartApplicationUpdateAsync is called. Restart and update
 * start a new process only after the close manager reports success.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Client.Core;

namespace Client.Windows.Common.Services.ApplicationService
{
    class ApplicationService : IApplicationService
    {
        private IApplicationCloseManager _applicationCloseManager;

        /// <summary>
        /// Captured once in the constructor. ChangeCulture does not update these fields, so
        /// CurrentCulture and CurrentCultureUi keep returning the construction-time values.
        /// </summary>
        private readonly CultureInfo _currentCulture;
        private readonly CultureInfo _currentCultureUi;

        private readonly Version _applicationVersion;
        private readonly string _applicationName;

        #region constructors

        public ApplicationService()
        {
            _currentCulture = Thread.CurrentThread.CurrentCulture;
            _currentCultureUi = Thread.CurrentThread.CurrentUICulture;
            
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            // ProductVersion must parse as a Version, or construction throws.
            _applicationVersion = new Version(versionInfo.ProductVersion);
            _applicationName = Path.GetFileNameWithoutExtension(versionInfo.FileName);
        }

        #endregion

        #region implementation of IApplicationService

        public async Task<bool> CloseAsync(bool force, CancellationToken cancellationToken)
        {
            // CompareExchange with null as both value and comparand never changes the field. It
            // returns the current value as an interlocked read, pairing with the
            // Interlocked.Exchange in the setter.
            var applicationCloseManager = Interlocked.CompareExchange(ref _applicationCloseManager, null, null);
            if (applicationCloseManager == null)
            {
                throw new InvalidOperationException("ApplicationCloseManager must be set. Call SetCurrentApplicationCloseManager(IApplicationCloseManager)");
            }

            bool closed = await applicationCloseManager.ApplicationCloseAsync(force, cancellationToken);

            return closed;
        }

        public async Task<bool> StartApplicationUpdateAsync(string installerPath, CancellationToken cancellationToken)
        {
            // Asks for a non-forced close. If the close manager declines, the installer is not
            // launched and false is returned.
            bool closed = await CloseAsync(false, cancellationToken);
            if (!closed)
            {
                return false;
            }
            Process.Start(installerPath);
            return true;
        }

        public void SetCurrentApplicationCloseManager(IApplicationCloseManager applicationCloseManager)
        {
            Interlocked.Exchange(ref _applicationCloseManager, applicationCloseManager);
        }

        public Version ApplicationVersion => _applicationVersion;
        public string ApplicationName => _applicationName;

        public event CurrentCultureChangedEventHandler CurrentCultureChanged;

        public CultureInfo CurrentCulture => _currentCulture;

        public CultureInfo CurrentCultureUi => _currentCultureUi;

        public void ChangeCulture(CultureInfo cultureInfo, CultureInfo cultureInfoUi)
        {
            var isChanged = false;

            // Only the calling thread's cultures are changed. The event fires once when either
            // culture differs, carrying both requested values.
            if (!Equals(Thread.CurrentThread.CurrentCulture, cultureInfo))
            {
                isChanged = true;
                Thread.CurrentThread.CurrentCulture = cultureInfo;
            }

            if (!Equals(Thread.CurrentThread.CurrentUICulture, cultureInfoUi))
            {
                isChanged = true;
                Thread.CurrentThread.CurrentUICulture = cultureInfoUi;
            }

            if (isChanged)
            {
                OnCurrentCultureChanged(new CurrentCultureChangedEventArgs(cultureInfo, cultureInfoUi));
            }
        }


        public async Task<bool> RestartAsync(bool force, CancellationToken cancellationToken)
        {
            var applicationCloseManager = Interlocked.CompareExchange(ref _applicationCloseManager, null, null);
            if (applicationCloseManager == null)
            {
                throw new InvalidOperationException("ApplicationCloseManager must be set. Call SetCurrentApplicationCloseManager(IApplicationCloseManager)");
            }

            bool closed = await ApplicationClose(force, cancellationToken, applicationCloseManager);
            if (!closed)
            {
                return false;
            }

            // A cancellation that arrives after a successful close throws here instead of
            // launching the new process.
            cancellationToken.ThrowIfCancellationRequested();

            // Restarts by starting the entry assembly's file as a new process.
            Process.Start(Assembly.GetEntryAssembly().Location);

            return true;
        }
        #endregion

        #region protected & private members

        protected virtual void OnCurrentCultureChanged(CurrentCultureChangedEventArgs e)
        {
            CurrentCultureChanged?.Invoke(this, e);
        }

        private static async Task<bool> ApplicationClose(bool force, CancellationToken cancellationToken, IApplicationCloseManager applicationCloseManager)
        {
            bool closed = await applicationCloseManager.ApplicationCloseAsync(force, cancellationToken);
            return closed;
        }
        #endregion
    }
}
