namespace Portable.Localization
{
    /// <summary>
    /// Texts shown to the user.
    /// </summary>
    public static class AppStrings
    {
        public static string UriScheme => "lordarel";

        public static string ContentNotFoundMessage => "The content was not found.";

        public static string FileNotFoundTemplate => "File {0} was not found.";
    }
}
