using System.Windows;
using Client.Wpf.Services;
using ExtraControlFeatures.Windows;
using Newtonsoft.Json;

namespace Client.Wpf.Helpers
{
    /// <summary>
    /// Удобняк для получения настроек приложения, сохраненных в текущем профиле
    /// </summary>
    public class SettingsViewHelperStatic
    {
        private static readonly object InstanceLocker;
        static SettingsViewHelperStatic()
        {
            InstanceLocker = new object();
        }

        private static SettingsViewHelperDelegate _instanceDelegate;
        private static ISettingsViewHelper _instance;
        /// <summary>
        /// Возвращает объект для получения настроек для текущего профиля
        /// </summary>
        /// <returns></returns>
        public static ISettingsViewHelper Current
        {
            // The instance is created lazily under the lock. If no delegate is set, Current
            // returns null and tries again on the next access.
            get
            {
                // ReSharper disable once InconsistentlySynchronizedField
                lock (InstanceLocker) return _instance ?? (_instance = _instanceDelegate?.Invoke());
            }
        }

        /// <summary>
        /// Устанавливает новыйы экземпляр SettingsViewHelper
        /// </summary>
        /// <param name="settingsViewHelperDelegate"></param>
        public static void SetInstance(SettingsViewHelperDelegate settingsViewHelperDelegate)
        {
            lock (InstanceLocker)
            {
                // Dropping the cached instance makes the next Current read call the new delegate.
                _instance = null;
                _instanceDelegate = settingsViewHelperDelegate;
            }
        }
    }
}
