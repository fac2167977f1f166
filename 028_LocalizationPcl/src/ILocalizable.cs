using System;

namespace LocalizationPcl
{
    /// <summary>
    /// A control whose texts follow the UI language.
    /// </summary>
    public interface ILocalizable
    {
        void UpdateLocalizedStrings();

        event EventHandler OnDestroy;
    }
}
