/*
 * Keeps a bindable copy of four boolean settings from a settings service. The constructor
 * snapshots the service's current values and subscribes to SettingsChanged. The handler routes
 * each change by property name to the matching private setter, which stores the value and raises
 * PropertyChanged. Dispose unsubscribes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Client.Wpf.Annotations;
using Client.Wpf.Services;

namespace Client.Wpf.Helpers
{
    internal class SettingsViewHelper : ISettingsViewHelper, INotifyPropertyChanged
    {
        private readonly ISettingsService _settingsService;
        private bool _readOnlyMode;
        private bool _autoCheckForUpdates;
        private bool _autoDetectSlateMode;
        private bool _isInSlateMode;

        public SettingsViewHelper(ISettingsService settingsService)
        {
            _settingsService = settingsService;
            _settingsService.SettingsChanged += _settingsService_SettingsChanged;
            // The snapshot writes the backing fields directly, so construction raises no
            // PropertyChanged.
            _readOnlyMode = _settingsService.ReadOnlyMode;
            _autoCheckForUpdates = _settingsService.AutoCheckForUpdates;
            _autoDetectSlateMode = _settingsService.AutoDetectSlateMode;
            _isInSlateMode = _settingsService.IsInSlateMode;
        }

        public bool ReadOnlyMode
        {
            get => _readOnlyMode;
            // Only the SettingsChanged handler calls these setters, and every call raises
            // PropertyChanged, even when the value is unchanged.
            private set
            {
                _readOnlyMode = value;
                OnPropertyChanged();
            }
        }

        public bool AutoCheckForUpdates
        {
            get => _autoCheckForUpdates;
            private set
            {
                _autoCheckForUpdates = value;
                OnPropertyChanged();
            }
        }

        public bool AutoDetectSlateMode
        {
            get => _autoDetectSlateMode;
            private set
            {
                _autoDetectSlateMode = value;
                OnPropertyChanged();
            }
        }

        public bool IsInSlateMode
        {
            get => _isInSlateMode;
            private set
            {
                _isInSlateMode = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Detaches from the service, so later setting changes no longer reach this instance.
        /// </summary>
        public void Dispose()
        {
            _settingsService.SettingsChanged -= _settingsService_SettingsChanged;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Names other than the four listed are ignored. NewValue is unboxed to bool, so a null or
        /// non-bool value for a matching name throws instead of updating the property. For example,
        /// "IsInSlateMode" with a boxed true sets IsInSlateMode to true and notifies listeners.
        /// </summary>
        private void _settingsService_SettingsChanged(object sender, SettingsChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The switch compares strings ordinally and case-sensitively, so a name such as
                // "readonlymode" matches no case and is ignored.
                case "ReadOnlyMode":
                    ReadOnlyMode = (bool)e.NewValue;
                    break;
                case "AutoCheckForUpdates":
                    AutoCheckForUpdates = (bool)e.NewValue;
                    break;
                case "AutoDetectSlateMode":
                    AutoDetectSlateMode = (bool)e.NewValue;
                    break;
                case "IsInSlateMode":
                    IsInSlateMode = (bool)e.NewValue;
                    break;
            }
        }
    }
}
