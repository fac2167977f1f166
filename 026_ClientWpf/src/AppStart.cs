/*
 * Configures MvvmCross startup for a WPF app whose start object type is given as a type parameter.
 * The setup creates App<TCustomAppStart>, runs the portable JavaScript services setup after the
 * base first-chance initialization, registers MvvmCross WPF bindings after the base last-chance
 * initialization, and sends trace output to DebugTrace.
 */
using System.Windows.Controls;
using MvvmCross.Wpf.Platform;
using MvvmCross.Wpf.Views.Presenters;
using MvvmCross.Core.ViewModels;
using MvvmCross.Wpf.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Core.Views;
using MvvmCross.Binding.Wpf;
using MvvmCross.Binding;
using System.Windows.Markup;
using MahApps.Metro.Controls;
using Client.Mobile.UI;
using Client.Windows.Common;
using Microsoft.Win32;
using System.Windows.Threading;
using MvvmCross.Binding.Bindings.Target.Construction;
using Client.Common.EBooks.DOM;
using MvvmCross.Platform.WeakSubscription;
using MvvmCross.Binding.Extensions;

namespace Client.Wpf
{
    public class Setup<TCustomAppStart> : MvxWpfSetup where TCustomAppStart : MvxNavigatingObject, IMvxAppStart, new()
    {
        public Setup(Dispatcher dispatcher, IMvxWpfViewPresenter presenter)
            : base(dispatcher, presenter)
        {

        }

        protected override IMvxApplication CreateApp()
        {
            return new App<TCustomAppStart>();
        }

        protected override void InitializeFirstChance()
        {
            base.InitializeFirstChance();

            // This runs after the base first-chance step, so it comes before the last-chance
            // binding registration.
            new Client.JavaScriptServices.Portable.Setup().Initialize();
        }

        protected override void InitializeLastChance()
        {
            base.InitializeLastChance();

            // The builder uses the MvvmCross binding type, and DoRegistration is what actually
            // registers it.
            var bindingBuilder = new MvxWindowsBindingBuilder(MvxWindowsBindingBuilder.BindingType.MvvmCross);
            bindingBuilder.DoRegistration();
        }

        protected override MvvmCross.Platform.Platform.IMvxTrace CreateDebugTrace()
        {
            return new DebugTrace();
        }
    }

    public class CustomAppStart : MvxNavigatingObject, IMvxAppStart
    {
        /// <summary>
        /// The hint is ignored and nothing is navigated to, so this start object opens no view
        /// model.
        /// </summary>
        public void Start(object hint = null)
        {
        }
    }
}
