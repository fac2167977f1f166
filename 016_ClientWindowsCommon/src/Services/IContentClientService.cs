/*
 * Gathers the current account and the providers for authorization, profiles, leases, keys,
 * catalog, bundles, bundle files, service configuration, package codes, state, usage tracking,
 * connection checks, OAuth2, URI translation and chat behind one interface. It also exposes the
 * app environment, the app state and an event monitor. Consumers read the provider they need from
 * a single property instead of receiving each provider separately.
 */
using System.Management;
using Client.AppServices.Portable.Interfaces;
using Client.Core.Portable.Interfaces;
using Client.Data.Portable;
using Client.Data.Interfaces;
using Client.DataProviders.Portable.Interfaces;
using Client.Windows.Common.ContentService;

namespace Client.Windows.Common.Services
{
    public interface IContentClientService
    {
        #region public properties

        IAccountInfo CurrentAccount { get; }

        IAuthorizationProvider AuthorizationProvider { get; }

        IProfileProvider ProfileProvider { get; }

        ILeaseProvider LeaseProvider { get; }

        IKeysProvider KeysProvider { get; }

        IContentItemProvider CatalogProvider { get; }

        IBundleProvider BundleProvider { get; }

        IBundleFileProvider BundleFileProvider { get; }

        IServiceConfigurationProvider ServiceProxyProvider { get; }

        IPackageCodesProvider PackagesCodesProvider { get; }

        IStateProvider StateProvider { get; }

        IContentUsageTracker ContentUsageTracker { get; }

        ICheckConnectionProvider CheckConnectionProvider { get; }

        IAppEnvironment AppEnvironment { get; }

        IAppState AppState { get; }

        IOAuth2Provider OAuth2 { get; }

        IContentServiceEventMonitor EventMonitor { get; }

        IUriTranslator UriTranslator { get; }

        IChatProvider ChatProvider { get; }

        #endregion
    }
}
