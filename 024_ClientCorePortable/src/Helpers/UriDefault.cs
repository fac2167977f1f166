using Portable.Localization;

namespace Client.Core.Portable.Helpers
{
    public class UriDefault
    {
        public static string Template = "{0}://{1}";

        public static string Collection = string.Format(Template, AppStrings.UriScheme, UriHelper.CollectionPath);

        public static string Login = string.Format(Template, AppStrings.UriScheme, UriHelper.LoginPath);

        public static string Settings = string.Format(Template, AppStrings.UriScheme, UriHelper.SettingsPath);
    }
}
