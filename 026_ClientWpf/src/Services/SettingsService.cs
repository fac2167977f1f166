/*
 * Wraps the application's Settings.Default in lock-guarded properties that raise SettingsChanged
 * and save changes on a timer. Each setter compares the stored value with the new one and returns
 * early when they are equal, so an unchanged assignment neither raises an event nor starts saving.
 * Otherwise the setter stores the value and calls ProcessSettingChanged, which enables the
 * auto-save timer and raises the event with the caller's property name. Saves from the timer,
 * ForceSave and Dispose all go through SafeSaveSettingsInternal under the same lock.
 */
using System;
using System.Runtime.CompilerServices;
using System.Timers;
using Client.Wpf.Properties;
using Timer = System.Timers.Timer;

namespace Client.Wpf.Services
{
    internal class SettingsService : ISettingsService, IDisposable
    {
        public event EventHandler<SettingsChangedEventArgs> SettingsChanged;

        public SettingsService()
        {
            _settingsLocker = new object();
            _settingsProvider = Settings.Default;
            // The timer starts disabled with AutoReset on. Once the first change enables it, it
            // saves every minute until disposed, and nothing in this class disables it again.
            _autoSaveTimer = new Timer
            {
                AutoReset = true,
                Interval = AutosaveIntervalDefault,
                Enabled = false
            };
            _autoSaveTimer.Elapsed += _autoSaveTimer_Elapsed;
        }

        protected virtual void OnSettingsChanged(SettingsChangedEventArgs e)
        {
            // The delegate is copied so that a handler removed on another thread between the check
            // and the call cannot cause a null invocation.
            var handler = SettingsChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Auto-save period in milliseconds: 60000 ms is one minute.
        /// </summary>
        public const int AutosaveIntervalDefault = 60000;
        #region ISettings Members
        public bool AlwaysShowSecondWindow
        {
            get
            {
                lock ( _settingsLocker )
                {
                    return _settingsProvider.AlwaysShowSecondWindow;
                }
            }

            set
            {
                lock ( _settingsLocker )
                {
                    if ( Equals ( _settingsProvider.AlwaysShowSecondWindow , value ) )
                        return;

                    _settingsProvider.AlwaysShowSecondWindow = value;
                }

                // The event is raised after the lock is released, so other threads are not blocked
                // on the settings lock while handlers run.
                ProcessSettingChanged ( value );
            }
        }

        public bool AutoCheckForUpdates
        {
            get
            {
                return _settingsProvider.AutoCheckForUpdates;   
            }
            set
            {
                lock (_settingsLocker)
                {
                    if (Equals(_settingsProvider.AutoCheckForUpdates, value))
                        return;
                    _settingsProvider.AutoCheckForUpdates = value;
                }

                ProcessSettingChanged(value);
            }
        }

        public bool AutoDetectSlateMode
        {
            get
            {
                lock ( _settingsLocker )
                {
                    return _settingsProvider.DetectSlateMode;
                }
            }

            set
            {
                lock ( _settingsLocker )
                {
                    if ( Equals ( _settingsProvider.DetectSlateMode , value ) )
                        return;

                    _settingsProvider.DetectSlateMode = value;

                    // This nested update runs inside the lock. C# locks are reentrant, so the
                    // private setter's own lock succeeds. That setter raises SettingsChanged for
                    // AutoDetectSlateModeChangedByUser first, while the lock is still held, and
                    // only then is AutoDetectSlateMode raised. Once the flag is already true, only
                    // the outer event fires.
                    AutoDetectSlateModeChangedByUser = true;
                }

                ProcessSettingChanged ( value );
            }
        }

        public bool AutoDetectSlateModeChangedByUser
        {
            get
            {
                lock ( _settingsLocker )
                {
                    return _settingsProvider.DetectSlateModeChangedByUser;
                }
            }

            // The setter is private, so in this class the flag is set only through
            // AutoDetectSlateMode or IsInSlateMode, and only ever to true.
            private set
            {
                lock ( _settingsLocker )
                {
                    if ( Equals ( _settingsProvider.DetectSlateModeChangedByUser , value ) )
                        return;

                    _settingsProvider.DetectSlateModeChangedByUser = value;
                }

                ProcessSettingChanged ( value );
            }
        }

        public bool ConnectionCheckEnabled
        {
            get
            {
                return _settingsProvider.ConnectionCheckEnabled;
            }
            set
            {
                lock (_settingsLocker)
                {
                    if (Equals(_settingsProvider.ConnectionCheckEnabled, value))
                        return;
                    _settingsProvider.ConnectionCheckEnabled = value;
                }

                ProcessSettingChanged(value);
            }
        }

        public bool CachingServerEnabled
        {
            get
            {
                return _settingsProvider.CachingServerEnabled;
            }
            set
            {
                lock (_settingsLocker)
                {
                    if (Equals(_settingsProvider.CachingServerEnabled, value))
                        return;
                    _settingsProvider.CachingServerEnabled = value;
                }

                ProcessSettingChanged(value);
            }
        }

        public String CachingServerAddress
        {
            get
            {
                lock (_settingsLocker)
                {
                    return _settingsProvider.CachingServerAddress;
                }
            }

            set
            {
                lock (_settingsLocker)
                {
                    // Equals on the boxed values compares string contents, so assigning an equal
                    // string does nothing. Null also equals null.
                    if (Equals(_settingsProvider.CachingServerAddress, value))
                        return;

                    _settingsProvider.CachingServerAddress = value;
                }

                ProcessSettingChanged(value);
            }
        }

        public int CachingServerPort
        {
            get
            {
                lock (_settingsLocker)
                {
                    return _settingsProvider.CachingServerPort;
                }
            }

            set
            {
                lock (_settingsLocker)
                {
                    // For the int port, Equals compares the boxed numbers. For example, setting
                    // 8080 over a stored 8080 raises nothing.
                    if (Equals(_settingsProvider.CachingServerPort, value))
                        return;

                    _settingsProvider.CachingServerPort = value;
                }

                ProcessSettingChanged(value);
            }
        }

        public bool IsInSlateMode
        {
            get
            {
                lock ( _settingsLocker )
                {
                    return _settingsProvider.IsInSlateMode;
                }
            }

            set
            {
                lock ( _settingsLocker )
                {
                    if ( Equals ( _settingsProvider.IsInSlateMode , value ) )
                        return;

                    _settingsProvider.IsInSlateMode = value;

                    // This is the same nested update as in AutoDetectSlateMode. It sets
                    // AutoDetectSlateModeChangedByUser to true, and that event fires before the
                    // IsInSlateMode event.
                    AutoDetectSlateModeChangedByUser = true;
                }

                ProcessSettingChanged ( value );
            }
        }


        public bool ReadOnlyMode
        {
            get
            {
                lock ( _settingsLocker )
                {
                    return _settingsProvider.ReadOnlyMode;
                }
            }

            set
            {
                lock ( _settingsLocker )
                {
                    if ( Equals ( _settingsProvider.ReadOnlyMode , value ) )
                        return;

                    _settingsProvider.ReadOnlyMode = value;
                }
                ProcessSettingChanged ( value );
            }
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            // The timer is disposed before the final save so no new Elapsed callback starts after
            // this point. The lock still orders any save already running.
            _autoSaveTimer.Dispose();

            SafeSaveSettingsInternal ();

            GC.SuppressFinalize ( this );
        }

        #endregion

        #region Implementation of ISettings

        private readonly Timer _autoSaveTimer;
        private readonly Settings _settingsProvider;
        private readonly Object _settingsLocker;
        /// <summary>
        /// Принудительное сохранение изменений в файл
        /// </summary>
        public void ForceSave ()
        {
            SafeSaveSettingsInternal ();
        }

        public string ApplicationCurrentLocale
        {
            get
            {
                lock (_settingsLocker)
                {
                    return _settingsProvider.Locale;
                }
            }
            set
            {
                lock (_settingsLocker)
                {
                    if (Equals(_settingsProvider.Locale, value))
                    {
                        return;
                    }

                    _settingsProvider.Locale = value;
                }

                ProcessSettingChanged(value);
            }
        }

        #endregion

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so callers pass
        /// only the value. For example, the CachingServerPort setter produces "CachingServerPort".
        /// </summary>
        private void ProcessSettingChanged ( Object value , [ CallerMemberName ] String propertyName = null )
        {
            _autoSaveTimer.Enabled = true;
            OnSettingsChanged(new SettingsChangedEventArgs(propertyName,value));
        }

        private void SafeSaveSettingsInternal ()
        {
            // The lock keeps Save from running while a setter is writing to Settings, whether it
            // is called from the timer, ForceSave or Dispose.
            lock ( _settingsLocker )
            {
                _settingsProvider.Save ();
            }
        }

        private void _autoSaveTimer_Elapsed ( object sender , ElapsedEventArgs e )
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI thread.
            SafeSaveSettingsInternal ();
        }
    }
}
