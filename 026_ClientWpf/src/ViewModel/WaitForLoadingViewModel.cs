/*
 * Shows a waiting page for a catalog item and, through LoadFinished, sends the root navigator to
 * that catalog's bundle address built from _catalogId. Load and Close only attach and detach the
 * CollectionItemWaitPageView. UpdateItemStateAsync asks the data provider for the bundle artifacts
 * of the same catalog.
 */
#region << Using >>

using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Obbetro.EBook.Client.Web.Services.Misc;
using Client.Windows.Common.DataProviders;
using Client.Windows.Common.Services;
using Client.Wpf.Navigator;
using Client.Wpf.Properties;
using Client.Wpf.View;

#endregion

namespace Client.Wpf.ViewModel {
    internal class WaitForLoadingViewModel : PageBaseViewModel {

        #region Fields

        private readonly string _catalogId;
        private IDataProviderService _dataProviderService;

        #endregion

        #region .ctor

        public WaitForLoadingViewModel(Uri uri, INavigator rootNavigator,  IUserInteractionService userInteractionService, string catalogId)
            : base(uri, rootNavigator, userInteractionService) {
        }
        #endregion

        #region Properties

        public override bool IsUseless {
            get {
                return true;
            }
        }
        #endregion

        #region Methods

        public override async Task Load(bool refresh = false) {
            IsLoaded = false;
            Content = new CollectionItemWaitPageView {
                DataContext = this,
            };
            // IsLoaded turns true only after the view has been assigned to Content.
            await Task.Delay(0);
            IsLoaded = true;
        }

        public override async Task Close() {
            Content = null;
            IsLoaded = false;
            await Task.Delay(0);
        }

        private async Task UpdateItemStateAsync() {
            // The artifacts are requested by the same catalog id that LoadFinished uses in its
            // address.
            var actifacts = await _dataProviderService.ObbetroDataProvider.GetBundleArtifacts(_catalogId);
        }

        private void LoadFinished() {
            var uriStr = String.Format("{0}://catalog/{1}/bundle/", "lordarel", _catalogId);
            RootNavigator.GoTo(new Uri(uriStr), NavigationTarget.Self);
        }

        #endregion
    }
}
