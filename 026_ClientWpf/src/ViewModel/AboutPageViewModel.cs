/*
 * Backs the About page. It shows the application version reported by IApplicationService and
 * builds its view on Load and drops it on Close. Every tenth click on the title flips the
 * ReadOnlyMode setting and tells the user about the new state in a message box.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DalraRex;
using Client.Core.Legacy.Portable.Helpers;
using Client.Data;
using Client.DataProviders.Portable;
using Client.Windows.Common.Services;
using Client.Wpf.Navigator;
using Client.Wpf.Properties;
using Client.Wpf.Services;
using Client.Wpf.View;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Client.Wpf.ViewModel
{
    /// <summary>
    /// Keeps its own references to the services because it uses the settings and application
    /// services as well as the interaction service given to the base class.
    /// </summary>
    public class AboutPageViewModel : PageBaseViewModel
    {
        private readonly IUserInteractionService _userInteractionService;
        private readonly ISettingsService _settingsService;
        private readonly IApplicationService _applicationService;
        private readonly MvxCommand _titleClickCommand;
        /// <summary>
        /// Counts title clicks for the lifetime of this view model and is never reset, so the
        /// toggle fires at clicks 10, 20, 30 and so on.
        /// </summary>
        private int _clicksCount;

        public AboutPageViewModel(Uri uri, INavigator rootNavigator, IUserInteractionService userInteractionService, ISettingsService settingsService, IApplicationService applicationService)
            : base(uri, rootNavigator, userInteractionService)
        {
            _userInteractionService = userInteractionService;
            _settingsService = settingsService;
            _applicationService = applicationService;
            _titleClickCommand = new MvxCommand(TitleClicked);


            // The caption comes from the localized strings.
            Title = Strings.PageCaptionAbout;
        }


        public ICommand TitleClickedCommand { get { return _titleClickCommand; } }

        public Version CurrentVersionOfUpdateService
        {
            get { return _applicationService.ApplicationVersion; }
        }



            public override bool IsUseless {get { return true; }}

        /// <summary>
        /// Creates a new AboutPageView bound to this view model on every Load, whatever the refresh
        /// flag.
        /// </summary>
        public override async Task Load(bool refresh)
        {
            Content = new AboutPageView()
            {
                DataContext = this,
            };
            IsLoaded = true;

            // Awaiting Task.Delay(0) completes at once; the method does all its work
            // synchronously.
            await Task.Delay(0);
        }

        /// <summary>
        /// Releases the view and marks the page unloaded, so a later Load builds a fresh view.
        /// </summary>
        public override async Task Close()
        {
            Content = null;
            IsLoaded = false;

            await Task.Delay(0);
        }

        private void TitleClicked()
        {
            _clicksCount++;
            // For example, clicks 1 to 9 do nothing, the 10th turns ReadOnlyMode on, and the 20th
            // turns it off again.
            if (_clicksCount % 10 == 0)
            {
                SwitchReadOnlyMode();
            }
        }



        /// <summary>
        /// Is async void, so TitleClicked does not wait for the message box; the setting is already
        /// switched before the message is shown.
        /// </summary>
        private async void SwitchReadOnlyMode()
        {
            var value = !_settingsService.ReadOnlyMode;
            _settingsService.ReadOnlyMode = value;
            if (value)
            {
                await _userInteractionService.ShowMessageAsync(Strings.DialogMessageCaption, Strings.AboutViewReadOnlyModeEnabled);
            }
            else
            {
                await _userInteractionService.ShowMessageAsync(Strings.DialogMessageCaption, Strings.AboutViewReadOnlyModeDisabled);
            }

        }
   }
}
