/*
 * Keeps the app's UI culture in one shared instance. Controls register once, have their strings
 * refreshed right away, and drop out of the list when they raise OnDestroy. SetLanguage changes
 * CurrentUICulture first and then refreshes every registered control, so each one reads its
 * strings under the new culture. Static lookups map between the language enum and a fixed culture
 * table.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using System.Resources;

namespace LocalizationPcl
{
    /// <summary>
    /// Контроль текущей локали UI
    /// Делегирует на себя управление локалями, обновляет зарегистрированные контролы
    /// </summary>
    public class UILocaleController
    {
        private static UILocaleController _instance = new UILocaleController();
        public static UILocaleController Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Список всех зарегистрированных для обновления контролов
        /// </summary>
        List<ILocalizable> _controls = new List<ILocalizable>();

        public struct LanguageCulture
        {
            public LanguageValue Language;
            public CultureInfo Culture;
        };

        public enum LanguageValue
        {
            System,
            English,
            Русский,
            Українська
        };

        /// <summary>
        /// The System entry holds the UI culture captured when this type is first initialised, so
        /// choosing System later restores that culture, not whatever was set since.
        /// </summary>
        public static readonly IList<LanguageCulture> Languages = new List<LanguageCulture>
        {
            new LanguageCulture {Language = LanguageValue.System, Culture = CultureInfo.CurrentUICulture},
            new LanguageCulture {Language = LanguageValue.English, Culture = new CultureInfo("en-US")},
            new LanguageCulture {Language = LanguageValue.Русский, Culture = new CultureInfo("ru-RU")},
            new LanguageCulture {Language = LanguageValue.Українська, Culture = new CultureInfo("uk-UA")}
        };

        public void Register(ILocalizable control)
        {
            _controls.Add(control);
            control.UpdateLocalizedStrings();
            // Each registration adds its own handler, so a control registered twice is listed
            // twice, and both entries leave when it is destroyed.
            control.OnDestroy += (s, e) => { _controls.Remove(control); };
        }

        void NotifyControls()
        {
            // обновляем все зарегистрированные контролы
            foreach (var control in _controls)
            {
                control.UpdateLocalizedStrings();
            }
        }

        public void SetLanguage(LanguageValue languageValue)
        {
            CultureInfo.CurrentUICulture = LanguageToLocale(languageValue);
            NotifyControls();
        }


        public static CultureInfo LanguageToLocale(LanguageValue lang)
        {
            // An enum value missing from the table yields a default entry whose Culture is null.
            return Languages.FirstOrDefault(item => item.Language == lang).Culture;
        }

        public static LanguageValue LocaleToLanguage(string locale)
        {
            // The match is an exact Name comparison and the first hit wins, and no match yields
            // the default, System. Because System comes first, a locale equal to the captured
            // culture, e.g. "ru-RU" on a Russian system, returns System rather than Русский.
            return Languages.FirstOrDefault(item => item.Culture.Name == locale).Language;
        }
    }
}
