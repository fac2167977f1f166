/*
 * Binds a key to the catalog item of the CollectionItemViewModel held in DataContext, either
 * through BindCommand or when an entry is picked in KeyList. Both paths call BindExecute, which
 * does nothing unless the DataContext is that view model and the key is a string.
 */
using System;
using System.Windows.Input;
using Client.Wpf.ViewModel;

namespace Client.Wpf.View
{
    /// <summary>
    /// Interaction logic for CollectionItemBindingView.xaml
    /// </summary>
    public partial class CollectionItemBindingView
    {
        public CollectionItemBindingView()
        {
            InitializeComponent();
            BindCommand = new Windows.Common.RelayCommand(BindExecute);
        }

        private async void BindExecute(object o)
        {
            var model = this.DataContext as CollectionItemViewModel;
            if (model != null)
            {
                var key = o as string;
                if (key != null)
                {
                    try
                    {
                        model.CatalogItemDescription.KeySn = await model.BindWithKey(key);
                    }
                    catch (Exception)
                    {
                    }
                    // Close runs even when BindWithKey throws, because the catch discards the
                    // exception; KeySn then keeps its old value.
                    await model.Close();
                }
            }
        }

        public ICommand BindCommand { get; set; }

        private void KeyList_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (KeyList.SelectedItem == null)
            {
                // A cleared selection is ignored, so no bind is attempted.
                return;
            }
            var item = (string)KeyList.SelectedItem;
            BindExecute(item);
        }
    }
}
