using System.Collections.Generic;

namespace Client.Wpf.Properties
{
    public static class AssemblyInfo
    {
        static AssemblyInfo()
        {
            SupportedLanguages = new[] { "en-US", "ru-RU" };
        }

        public static IEnumerable<string> SupportedLanguages
        {
            get; private set;
        }
    }
}
