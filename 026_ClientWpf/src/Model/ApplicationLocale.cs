/*
 * Plain holder for a locale's Title and IetfValue strings.
 */
namespace Client.Wpf.Model
{
    public class ApplicationLocale
    {
        public string Title
        {
            get; set;
        }

        public string IetfValue
        {
            get; set;
        }
    }
}
