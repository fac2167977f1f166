/*
 * Holds a login and password pair for proxy authorization.
 */
namespace Client.Wpf.ViewModel
{
    public class ProxyAuthorizationParameters
    {
        public string Login { get; set; }

        public string Password { get; set; }  
    }
}
