/*
 * Event data carrying the new current culture and the new UI culture as two separate values;
 * neither is checked for null.
 */
using System;
using System.Globalization;

namespace Client.Windows.Common.Services
{
    public class CurrentCultureChangedEventArgs : EventArgs
    {
        private readonly CultureInfo _currentCultureInfo;
        private readonly CultureInfo _cultureInfoUi;
        public CurrentCultureChangedEventArgs(CultureInfo cultureInfo, CultureInfo cultureInfoUi)
        {
            _currentCultureInfo = cultureInfo;
            _cultureInfoUi = cultureInfoUi;
        }

        /// <summary>
        /// The culture used for formatting, which can differ from CultureInfoUi below.
        /// </summary>
        public CultureInfo CurrentCultureInfo
        {
            get { return _currentCultureInfo; }
        }

        public CultureInfo CultureInfoUi
        {
            get { return _cultureInfoUi; }
        }
    }
}
