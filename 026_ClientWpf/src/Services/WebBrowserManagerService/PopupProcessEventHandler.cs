/*
 * Declares an event handler delegate taking a sender and PopupProcessEventArgs.
 */
namespace Client.Wpf.Services.WebBrowserManagerService
{
  public delegate void PopupProcessEventHandler(object sender, PopupProcessEventArgs e);
}
