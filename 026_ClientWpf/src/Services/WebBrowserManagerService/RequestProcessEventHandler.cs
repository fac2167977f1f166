/*
 * Declares an event handler delegate taking a sender and RequestProcessEventArgs.
 */
namespace Client.Wpf.Services.WebBrowserManagerService
{
  public delegate void RequestProcessEventHandler(object sender, RequestProcessEventArgs e);
}
