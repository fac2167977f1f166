/*
 * Sets up the empty-page view, then, once its markup is loaded, hides the shop button and shows
 * the collection and help buttons.
 */
using System.Windows;
using System.Windows.Controls;

namespace Client.Wpf.View
{
    /// <summary>
    /// Логика взаимодействия для EmptyPageView.xaml
    /// </summary>
    public partial class EmptyPageView : UserControl
    {
        public EmptyPageView()
        {
            InitializeComponent();
            ShopButton.Visibility = Visibility.Collapsed;
            ShowCollectionButton.Visibility = Visibility.Visible;
            HelpButton.Visibility = Visibility.Visible;
        }
    }
}
