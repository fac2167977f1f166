/*
 * Is the code-behind of the embedded CefSharp browser page. On construction it sets every generic
 * font family of the browser to Calibri, it lets code open the browser's context menu on demand,
 * and it hands the native context-menu event to the WebPageViewModel's command instead of letting
 * WPF open the menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Client.Wpf.ViewModel;
using MvvmCross.Platform;

namespace Client.Wpf.View
{
    /// <summary>
    /// Interaction logic for WebPageView.xaml
    /// </summary>
    public partial class WebPageView : UserControl
    {
        public WebPageView()
        {
            InitializeComponent();
            
            // All six generic families (cursive, fantasy, fixed, sans-serif, serif, standard) are
            // mapped to the same font, so pages that ask for any of them render in Calibri.
            var fontFamily = "Calibri";
            BrowserCtl.BrowserSettings.CursiveFontFamily = fontFamily;
            BrowserCtl.BrowserSettings.FantasyFontFamily = fontFamily;
            BrowserCtl.BrowserSettings.FixedFontFamily = fontFamily;
            BrowserCtl.BrowserSettings.SansSerifFontFamily = fontFamily;
            BrowserCtl.BrowserSettings.SerifFontFamily = fontFamily;
            BrowserCtl.BrowserSettings.StandardFontFamily = fontFamily;

        }

        public void ShowContextMenu()
        {
            // Anchors the browser's own ContextMenu to the browser before opening it.
            BrowserCtl.ContextMenu.PlacementTarget = BrowserCtl;
            BrowserCtl.ContextMenu.IsOpen = true;
        }

        private void BrowserCtl_OnLoadError(string failedurl, CefSharp.CefErrorCode errorcode, string errortext)
        {
        }

        private void BrowserCtl_OnTouchMove(object sender, TouchEventArgs e)
        {
        }

        private void BrowserCtl_OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
        }

        /// <summary>
        /// Requires DataContext to be a WebPageViewModel, or the cast throws. The command runs
        /// first, and setting Handled then stops WPF from opening the menu by itself.
        /// </summary>
        private void FrameworkElement_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

            var menu = ((Control)sender).ContextMenu;
            var viewModel = (WebPageViewModel)DataContext;
            viewModel.ContextMenuOpeningCommand.Execute(null);

            e.Handled = true;
        }
    }
}
