/*
 * Abstract shared base for the application's MvvmCross WPF views, adding nothing to MvxWpfView.
 */
using System.Windows;
using System.Windows.Controls;
using Client.Wpf.ViewModel;
using MvvmCross.Wpf.Views;

namespace Client.Wpf.View
{
    public abstract class BaseView : MvxWpfView
    {
        protected BaseView() : base()
        {
        }
    }
}
