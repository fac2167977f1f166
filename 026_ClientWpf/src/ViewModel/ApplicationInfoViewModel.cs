/*
 * Backs the application information page with the localized application name and the product
 * version read from the running assembly's file version info, and creates or drops its view on
 * Load and Close.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Client.Wpf.AppIdentity;
using Client.Wpf.Navigator;
using Client.Wpf.View;

namespace Client.Wpf.ViewModel
{
    public class ApplicationInfoViewModel : PageBaseViewModel
    {
        private string _name;
        private string _version;


        public ApplicationInfoViewModel(Uri uri, INavigator rootNavigator, IUserInteractionService userInteractionService)
            : base(uri, rootNavigator, userInteractionService)
        {
            Name = Strings.ApplicationName;
            // Reads ProductVersion from the file version resource of the executing assembly's file
            // on disk.
            var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Version = fileVersion.ProductVersion;
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public override bool IsUseless { get { return true; } }

        public string Version
        {
            get { return _version; }
            set { SetProperty(ref _version, value); }
        }

        /// <summary>
        /// IsLoaded is cleared before the view is built and set again after it, so bindings see the
        /// page as unloaded while the new content is being assigned.
        /// </summary>
        public override async Task Load(bool refresh)
        {
            IsLoaded = false;

            Content = new ApplicationInfoPageView()
            {
                DataContext = this,
            };

            await Task.Delay(0);

            IsLoaded = true;
        }

        public override async Task Close()
        {
            Content = null;
            IsLoaded = false;

            await Task.Delay(0);
        }
    }
}
