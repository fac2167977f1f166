/*
 * Turns a URI into the view model that should display it. GetResource asks the data provider
 * service for the provider matching the URI and fetches the resource info. It then follows a
 * redirect, turns a failure status into an error page, or dispatches on the "type" property to one
 * of the private Get*Resource builders. Each builder constructs a view model from the URI, the
 * root navigator and the injected services that view model needs. Audio types are played through
 * the shared audio player and yield null, and unmatched types become an external page for http
 * addresses or an error page otherwise.
 */
using Client.Wpf.Navigator;
using Client.Windows.Common.DataProviders;
using Client.Windows.Common.Services;
using Client.DataProviders.Portable;
using Client.Wpf.Properties;
using System;
using System.Threading.Tasks;
using Portable.Logger;
using Client.Wpf.Services;
using WPF.AudioPlayer;

namespace Client.Wpf.ViewModel
{
    public class ResourceFactory
    {
        /// <summary>
        /// Services injected once and handed through to the view models built below; besides these
        /// and ErrorUrl the class keeps no state.
        /// </summary>
        private readonly IUserInteractionService _userInteractionService;
        private readonly ISettingsService _settingsService;
        private readonly IUpdateService _updateService;
        private readonly IDataProviderService _dataProviderService;
        private readonly IContentClientService _contentClientService;
        private readonly IAuthManagerService _authManagerService;
        private readonly IApplicationService _applicationService;
        private readonly IBookmarkService _bookmarkService;
        private readonly INoteService _noteService;
        private readonly IWebBrowserManagerService _webBrowserManagerService;

        /// <summary>
        /// Stores each service reference exactly as given, with no null checks.
        /// </summary>
        public ResourceFactory(IUserInteractionService userInteractionService, 
            ISettingsService settingsService, 
            IUpdateService updateService, 
            IDataProviderService dataProviderService, 
            IContentClientService contentClientService,
            IAuthManagerService authManagerService,
            IApplicationService applicationService,
            IBookmarkService bookmarkService,
            INoteService noteService,
            IWebBrowserManagerService webBrowserManagerService)
        {
            _userInteractionService = userInteractionService;
            _settingsService = settingsService;
            _updateService = updateService;
            _dataProviderService = dataProviderService;
            _contentClientService = contentClientService;
            _authManagerService = authManagerService;
            _applicationService = applicationService;
            _bookmarkService = bookmarkService;
            _noteService = noteService;
            _webBrowserManagerService = webBrowserManagerService;
        }

        /// <summary>
        /// Shared static address in a custom scheme for other code to use; the error pages built
        /// here carry the requested uri instead.
        /// </summary>
        public static Uri ErrorUrl = new Uri("lordarel://error");

        /// <summary>
        /// Resolves uri to a page for rootNavigator: a null uri gives an empty page, an audio type
        /// gives null after playback starts, and every other outcome gives a view model, including
        /// an error page for failures.
        /// </summary>
        public async Task<IResource> GetResource(Uri uri, INavigator rootNavigator)
        {
            if (uri == null)
                return await GetEmptyResource(rootNavigator);

            // The provider is chosen per URI, and its ResourceResult status and Properties drive
            // every branch below.
            ResourceResult info =
                await _dataProviderService.GetProviderForResource(uri).GetResourceInfo(uri);

            // A redirect is checked before the general non-Ok handling, so it never reaches the
            // error switch.
            if (info.Status == ResourceResultStatus.Redirect)
            {
                try
                {
                    // new Uri throws UriFormatException for a relative or malformed address, and
                    // ArgumentNullException for a null one, which the general catch below handles.
                    Uri u = new Uri(info.Address);
                    // Re-enters GetResource with the target, so a chain of redirects is followed
                    // until a non-redirect status comes back.
                    return await GetResource(u, rootNavigator); // redirect
                }
                catch (UriFormatException)
                {
                    // The error page is tied to the originally requested uri, while the message
                    // shows the address that could not be parsed.
                    return await GetErrorResource(uri, rootNavigator, Strings.ErrorMessageResourceNotFound + ": " + info.Address);
                }
                catch (Exception e)
                {
                    // Catches anything else, including exceptions from the awaited recursive call,
                    // logs only the message and shows the same not-found page.
                    Log.Error("get resource fail {0}", e.Message);
                    return await GetErrorResource(uri, rootNavigator, Strings.ErrorMessageResourceNotFound + ": " + info.Address);
                }
            }

            if (info.Status != ResourceResultStatus.Ok)
            {
                string errorDesc = "";
                // Optional detail suffix; for example an "error" property of "timeout" makes
                // errorDesc ": timeout", which is appended to the status message.
                if (info.Properties != null && info.Properties.ContainsKey("error"))
                {
                    errorDesc = string.Concat(": ", info.Properties["error"]);
                }
                switch (info.Status)
                {
                    case ResourceResultStatus.NotFound:
                        return await GetErrorResource(uri, rootNavigator, Strings.ErrorMessageResourceNotFound + errorDesc);

                    case ResourceResultStatus.NetError:
                        // Stays null unless the provider supplied a "code" property of the enum
                        // type itself; a value of any other type is ignored.
                        ResourceResultStatusErrorCode? errCode = null;
                        string s = Strings.ErrorMessageNetError + errorDesc;
                        if (info.Properties != null && info.Properties.ContainsKey("code") && info.Properties["code"] is ResourceResultStatusErrorCode)
                        {
                            errCode = (ResourceResultStatusErrorCode)info.Properties["code"];
                            if (errCode == ResourceResultStatusErrorCode.NetworkNotAvailable)
                            {
                                // Network unavailability replaces the whole message, dropping
                                // errorDesc, and the text depends on whether the user is currently
                                // authorized.
                                s = _authManagerService.IsAuthorized ? Strings.WebPageViewModel_GoToCollectionIfNetworkNotAvailable 
                                    : Strings.WebPageViewModel_NetworkNotAvailableButNotAuthorized;
                            }
                        }
                        // This is the only branch that passes an error code on to the error page.
                        return await GetErrorResource(uri, rootNavigator, s, errCode);

                    case ResourceResultStatus.AccessError:
                        return await GetErrorResource(uri, rootNavigator, Strings.ErrorMessageAccessDenied + errorDesc);

                    case ResourceResultStatus.NeedAuthorizeError:
                        return await GetErrorResource(uri, rootNavigator, Strings.ErrorMessageAuthorizationRequired + errorDesc);

                    // Any other non-Ok status is reported as not found.
                    default:
                        return await GetErrorResource(uri, rootNavigator, Strings.ErrorMessageResourceNotFound + errorDesc);
                }
            }

            // The Ok path reads the "type" property, which must be a string for the cast to
            // succeed.
            string type = info.Properties.ContainsKey("type") ? (string)info.Properties["type"] : null;
            // A missing, null or empty type yields the cannot-determine-type error page.
            if (String.IsNullOrEmpty(type))
            {
                return await GetErrorResource(uri, rootNavigator, Strings.ErrorMessageCantDetermineResourceType);
            }

            // Matching is exact and case-sensitive; a type that matches no case falls through to
            // the http check after the switch.
            switch (type)
            {
                case "application/x-pelteno-сollection":
                    return await GetCollectionResource(uri, rootNavigator);
                case "application/x-pelteno-appinfo":
                    return await GetApplicationInfoResource(uri, rootNavigator);
                case "application/x-pelteno-settings":
                    return await GetSettingsResource(uri, rootNavigator);
                case "application/x-pelteno-about":
                    return await GetAboutResource(uri, rootNavigator);
                case "application/x-pelteno-log":
                    return await GetLogResource(uri, rootNavigator);
                case "application/x-pelteno-downloads":
                    return await GetDownloadsStateResource(uri, rootNavigator);
                case "application/x-pelteno-update":
                    return await GetUpdateResource(uri, rootNavigator);
                case "application/x-pelteno-newpage":
                    // A new-page type ignores the uri and gives the same empty page as a null uri.
                    return await GetEmptyResource(rootNavigator);
                case "application/epub+zip":
                    return await GetEpubResource(uri, rootNavigator);
                case "application/pdf":
                    return await GetPdfResource(uri, rootNavigator);
                case "application/x-pelteno-waitcatalog":
                    return await GetWaitCatalogResource(uri, rootNavigator);

                // HTML pages and JPEG or PNG images all open in the web page view model.
                case "application/xhtml+xml":
                case "text/html":
                case "image/jpeg":
                case "image/pjpeg":
                case "image/png":
                    return await GetWebResource(uri, rootNavigator);

                case "audio/mpeg":
                case "audio/x-ms-wma":
                case "audio/x-mpeg-3":
                    // Playback goes through the singleton player and no page is created, so
                    // callers of GetResource receive null here.
                    WindowsAudioPlayer.Instance.Play(uri);
                    return null;
            }

            // Matches any URI whose text starts with "http", which covers both http and https.
            if (uri.ToString().StartsWith("http"))
            {
                return await GetExternalResource(uri, rootNavigator);
            }

            // Reached only for a non-http URI whose type matched no case.
            return await GetErrorResource(uri, rootNavigator, Strings.ErrorMessageResourceNotSupported);
        }

        /// <summary>
        /// Only the EPUB page receives the web browser manager service.
        /// </summary>
        private async Task<IResource> GetEpubResource(Uri uri, INavigator rootNavigator)
        {
            var page = new EpubPageViewModel(uri, rootNavigator, _userInteractionService
                , _bookmarkService, _noteService, _webBrowserManagerService);
            // Task.Delay(0) returns an already completed task, so the view model is built
            // synchronously and the returned task is complete.
            await Task.Delay(0);
            return page;
        }

        private async Task<IResource> GetPdfResource(Uri uri, INavigator rootNavigator)
        {
            var page = new PdfPageViewModel(uri, rootNavigator, _userInteractionService, _bookmarkService, _noteService);
            await Task.Delay(0);
            return page;
        }

        private async Task<IResource> GetWaitCatalogResource(Uri uri, INavigator rootNavigator)
        {
            // Same view model as a lease-info collection item, but targeted at download-and-wait.
            var page = new CollectionItemViewModel(uri, rootNavigator, _userInteractionService, CollectionItemViewTarget.DownloadAndWait);
            await Task.Delay(0);
            return page;
        }

        private async Task<IResource> GetWebResource(Uri uri, INavigator rootNavigator)
        {
            var page = new WebPageViewModel(uri, rootNavigator, _userInteractionService, _authManagerService, _noteService);
            await Task.Delay(0);
            return page;
        }

        private async Task<IResource> GetExternalResource(Uri uri, INavigator rootNavigator)
        {
            var page = new ExternalPageViewModel(uri, rootNavigator, _userInteractionService);
            await Task.Delay(0);
            return page;
        }

        private async Task<IResource> GetCollectionResource(Uri uri, INavigator rootNavigator)
        {
            // The delay runs first, so the regex checks and construction below also finish
            // synchronously.
            await Task.Delay(0);

            // The page pattern is tested first, so a URI matching both patterns opens as a
            // collection page rather than an item.
            if (CollectionPageViewModel.UriRegex.IsMatch(uri.ToString()))
            {
                return new CollectionPageViewModel(uri, rootNavigator, _userInteractionService, _contentClientService, _dataProviderService, _authManagerService);
            }
            if (CollectionItemViewModel.UriRegex.IsMatch(uri.ToString()))
            {
                // A collection item URI opens in lease-info mode.
                return new CollectionItemViewModel(uri, rootNavigator, _userInteractionService, CollectionItemViewTarget.LeaseInfo);
            }

            // A collection-typed URI that matches neither pattern is reported as not found.
            return await GetErrorResource(uri, rootNavigator, Strings.ErrorMessageResourceNotFound);
        }

        private async Task<IResource> GetApplicationInfoResource(Uri uri, INavigator rootNavigator)
        {
            var page = new ApplicationInfoViewModel(uri, rootNavigator, _userInteractionService);
            await Task.Delay(0);
            return page;
        }

        private async Task<IResource> GetSettingsResource(Uri uri, INavigator rootNavigator)
        {
            // Settings get both the update and application services, besides the settings service
            // itself.
            var page = new SettingsPageViewModel(uri, 
                rootNavigator, 
                _updateService, 
                _settingsService, 
                _userInteractionService,
                _applicationService);
            await Task.Delay(0);
            return page;
        }

        private async Task<IResource> GetAboutResource(Uri uri, INavigator rootNavigator)
        {
            var page = new AboutPageViewModel(uri, 
                rootNavigator, 
                _userInteractionService,
                _settingsService,
                _applicationService);
            await Task.Delay(0);
            return page;
        }

        private async Task<IResource> GetLogResource(Uri uri, INavigator rootNavigator)
        {
            var page = new LogPageViewModel(uri, rootNavigator, _userInteractionService);
            await Task.Delay(0);
            return page;
        }

        private async Task<IResource> GetDownloadsStateResource(Uri uri, INavigator rootNavigator)
        {
            var page = new DownloadsPageViewModel(uri, rootNavigator, _userInteractionService);
            await Task.Delay(0);
            return page;
        }

        private async Task<IResource> GetUpdateResource(Uri uri, INavigator rootNavigator)
        {
            var page = new UpdatePageViewModel(uri, 
                rootNavigator, 
                _applicationService,
                _userInteractionService, 
                _updateService);
            await Task.Delay(0);
            return page;
        }

        /// <summary>
        /// Takes no uri; the empty page depends only on the navigator.
        /// </summary>
        private async Task<IResource> GetEmptyResource(INavigator rootNavigator)
        {
            var page = new EmptyPageViewModel(rootNavigator);
            await Task.Delay(0);
            return page;
        }

        /// <summary>
        /// Every failure path funnels through here; errorCode defaults to null and is set only by
        /// the network error branch.
        /// </summary>
        private async Task<IResource> GetErrorResource(Uri uri, INavigator rootNavigator, string reason, ResourceResultStatusErrorCode? errorCode = null)
        {
            var errorPage = new ErrorPageViewModel(uri, rootNavigator, _userInteractionService, reason, errorCode);
            await Task.Delay(0);
            return errorPage;
        }

    }
}
