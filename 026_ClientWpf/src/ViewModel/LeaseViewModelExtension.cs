/*
 * Fills a CatalogItemDescription from a Lease and then works out its display state.
 * LoadStaticValues copies catalog fields, and LoadEnd, LoadCover and LoadAsync add the bound key
 * serial and the cover URL; LoadAsync runs static values, cover and key in one awaited pass.
 * UpdateState and UpdateStateAsync read the KeySn and AvailableOffline values that the loaders
 * set, so they run after loading. Services are resolved from the MvvmCross singleton registry on
 * each call, and the synchronous methods block on task results.
 */
#region Using Directives

using System;
using System.Linq;
using System.Threading.Tasks;
using Client.DataProviders.Portable.Interfaces;
using Client.Windows.Common.DataProviders;
using Client.Windows.Common.DataProviders.Enumerations;
using Client.Windows.Common.Services;
using Client.Wpf.Model;
using DalraRex;
using Portable.Logger;

using MvvmCross.Platform;
#endregion

namespace Client.Wpf.ViewModel
{
    public static class LeaseViewModelExtension
    {
        /// <summary>
        /// Copies the values that need no service call. KeySn is cleared here so that a later
        /// LoadEnd or LoadAsync sets it. State is changed only to NotSupportedPlatform and
        /// otherwise keeps what it held.
        /// </summary>
        public static void LoadStaticValues(this Lease source,
            CatalogItemDescription destination)
        {
            var catalog = source.Catalog;

            destination.KeySn = null;
            destination.Title = catalog.Title;

            if (!catalog.IsWindowsPlatformSupported())
            {
                destination.State = ContentItemStateEnum.NotSupportedPlatform;
            }
            // A null Options collection gives an empty string, and a null Value for the key also
            // ends as an empty string through the null-coalescing fallback.
            destination.Authors = catalog.Options == null
                                      ? string.Empty
                                      : catalog.Options.FirstOrDefault(o => o.Key == "authors").Value ?? string.Empty;
            destination.PublishingHouse = catalog.Options == null
                                              ? string.Empty
                                              : catalog.Options.FirstOrDefault(o => o.Key == "publisher").Value ?? string.Empty;
            destination.Annotation = catalog.Description;
            // A lease with no expiration shows the literal text Termless; a dated one uses the
            // current culture's short date pattern.
            destination.ExpirationDate = source.ExpirationDate != null ? source.ExpirationDate.Value.ToShortDateString() : "Termless";
            destination.AvailableOffline = source.AvailableOffline;
            // Key numbers are joined with single spaces, so keys numbered A1 and B2 give A1 B2,
            // and no keys give an empty string.
            destination.BindedWith = string.Join(" ", source.Keys.Select(bk => bk.Number));

            destination.SetLoadComplitedFlag();
        }

        /// <summary>
        /// Finds the bound key by blocking on FindAcceptableKey. A failure, which comes out of
        /// Result as an AggregateException, is passed to SetLoadComplitedFlag. When
        /// rethrowException is set, the bare throw rethrows it with its original stack. A null key
        /// leaves KeySn unchanged.
        /// </summary>
        public static void LoadEnd(this Lease source,
            CatalogItemDescription destination,
            bool rethrowException = false)
        {
            var keysService = Mvx.GetSingleton<IKeysService>();
            try
            {
                var key = keysService.FindAcceptableKey(source.Keys).Result;
                if (key != null)
                {
                    destination.KeySn = key.Number;
                }
                destination.SetLoadComplitedFlag();
            }
            catch (Exception e)
            {
                destination.SetLoadComplitedFlag(e);
                if (rethrowException)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Makes at most two attempts at the cover URL. Retry starts at 1, so the loop condition is
        /// true once after a failure and false after the second failure; success leaves through
        /// break.
        /// </summary>
        public static void LoadCover(this Lease source,
            CatalogItemDescription destination)
        {
            var contentClientService = Mvx.GetSingleton<IContentClientService>();
            var catalog = source.Catalog;
            bool? coverExists = null;

            int retry = 2-1;
            do
            {
                try
                {
                    var provider = contentClientService.CatalogProvider;
                    // The existence result is kept across attempts, so a retry after GetCoverUrl
                    // failed skips the CoverExists call.
                    coverExists = coverExists ?? provider.CoverExists(catalog.Id).Result;
                    if(coverExists.Value)
                    {
                        string url = provider.GetCoverUrl(source.Catalog.Id).Result;
                        destination.CoverUrl = url;
                    }
                    break;
                }
                catch(AggregateException e)
                {
                    // Only AggregateException, the wrapper that Result throws, is caught here.
                    // Flattening and taking the base exception reaches the underlying error, and a
                    // TaskCanceledException is logged as a timeout. The log says yes after the
                    // first failure and no after the second.
                    var baseException = e.Flatten().GetBaseException();

                    if (baseException is TaskCanceledException)
                    {
                        Log.Error(String.Format("Load cover for lease {0} timeout, retry ? {1}.", source.Id, retry > 0 ? "yes" : "no"));
                    }
                    else
                    {
                        Log.Error(String.Format("Load cover for lease {0} error. retry ? {1}. Message {2} {3}.", source.Id, retry > 0 ? "yes" : "no", baseException.Message, baseException.StackTrace));
                    }
                }
            } while (retry-- > 0);
        }

        /// <summary>
        /// Awaited counterpart that runs the static values, the cover and the key in sequence, with
        /// a single cover attempt. An error at any step, including the static values, skips the
        /// remaining steps and goes to SetLoadComplitedFlag(e).
        /// </summary>
        public static async Task LoadAsync(this Lease source,
            CatalogItemDescription destination,
            bool rethrowException = false)
        {
            var contentClientService = Mvx.GetSingleton<IContentClientService>();
            var keysService = Mvx.GetSingleton<IKeysService>();
            try
            {
                LoadStaticValues(source, destination);
                var catalog = source.Catalog;
                var coverExists = await contentClientService.CatalogProvider.CoverExists(catalog.Id);
                if (coverExists)
                {
                    destination.CoverUrl = await contentClientService.CatalogProvider.GetCoverUrl(catalog.Id);
                }
                var key = await keysService.FindAcceptableKey(source.Keys);
                if (key != null)
                {
                    destination.KeySn = key.Number;
                }

                destination.SetLoadComplitedFlag();
            }
            catch (Exception e)
            {
                destination.SetLoadComplitedFlag(e);
                if (rethrowException)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Sets statuses, allowed actions and State, leaving an item already marked
        /// NotSupportedPlatform untouched. The device key is looked up with a null key list, and
        /// its presence is what isLocked means here; KeySn from the loaders decides isBinded.
        /// </summary>
        public static void UpdateState(this CatalogItemDescription destination)
        {
            if (destination.State == ContentItemStateEnum.NotSupportedPlatform)
            {
                return;
            }

            var dataProviderService = Mvx.GetSingleton<IDataProviderService>();
            var deviceKey = Mvx.GetSingleton<IKeysService>().FindAcceptableKey(null).Result;
            var bundleArtifacts = dataProviderService.ObbetroDataProvider.GetBundleArtifacts(destination.CatalogId).Result;
            
            var statusStringHave = Client.Wpf.Properties.Strings.CollectionItemViewHaveItem;
            var statusStringHaveNot = Client.Wpf.Properties.Strings.CollectionItemViewHaveNotItem;

            destination.LicenseStatus = bundleArtifacts.License == null ? statusStringHaveNot : statusStringHave;
            destination.SignatureStatus = bundleArtifacts.Signature == null ? statusStringHaveNot : statusStringHave;

            destination.BundleStatus = bundleArtifacts.Bundle == null
                                           ? statusStringHaveNot
                                           : bundleArtifacts.Bundle.DownloadStatus.ToStatusString();

            var isCompleteness = bundleArtifacts.IsCompleteness;
            var isLocked = deviceKey != null;
            var isBinded = destination.KeySn != null;

            destination.IsUnbindable = isBinded;
            destination.IsBindable = !isBinded;
            // Download needs an item that is not yet offline and a device key. Removal also needs
            // a complete bundle.
            destination.CanDownload = !destination.AvailableOffline && isLocked;
            destination.CanRemove = destination.AvailableOffline && isLocked && isCompleteness;

            // Example: AvailableOffline true, KeySn set, incomplete bundle, device key found and
            // State Downloading gives no change, so a running download is not reset to Queued.
            // With no device key the state becomes Locked. Items that are not both offline and
            // bound become Purchased or PurchasedLocked.
            if (destination.AvailableOffline && isBinded)
            {
                if (isCompleteness)
                {
                    destination.State = isLocked ? ContentItemStateEnum.OnDevice : ContentItemStateEnum.OnDeviceReadOnly;
                }
                else
                {
                    if (!isLocked)
                        destination.State = ContentItemStateEnum.Locked;
                    else if (destination.State != ContentItemStateEnum.Downloading)
                        destination.State = ContentItemStateEnum.Queued;
                }
            }
            else
            {
                destination.State = isLocked ? ContentItemStateEnum.Purchased : ContentItemStateEnum.PurchasedLocked;
            }
        }

        /// <summary>
        /// Keeps the same rules as UpdateState but awaits the lookups instead of blocking. A change
        /// to one must be repeated in the other so both callers see the same states.
        /// </summary>
        public static async Task UpdateStateAsync(this CatalogItemDescription destination)
        {
            if (destination.State == ContentItemStateEnum.NotSupportedPlatform)
            {
                return;
            }

            var dataProviderService = Mvx.GetSingleton<IDataProviderService>();
            var deviceKey = await Mvx.GetSingleton<IKeysService>().FindAcceptableKey(null);
            var bundleArtifacts = await dataProviderService.ObbetroDataProvider.GetBundleArtifacts(destination.CatalogId);

            var statusStringHave = Client.Wpf.Properties.Strings.CollectionItemViewHaveItem;
            var statusStringHaveNot = Client.Wpf.Properties.Strings.CollectionItemViewHaveNotItem;

            destination.LicenseStatus = bundleArtifacts.License == null ? statusStringHaveNot : statusStringHave;
            destination.SignatureStatus = bundleArtifacts.Signature == null ? statusStringHaveNot : statusStringHave;

            destination.BundleStatus = bundleArtifacts.Bundle == null
                                           ? statusStringHaveNot : bundleArtifacts.Bundle.DownloadStatus.ToStatusString();

            var isCompleteness = bundleArtifacts.IsCompleteness;
            var isLocked = deviceKey != null;
            var isBinded = destination.KeySn != null;

            destination.IsUnbindable = isBinded;
            destination.IsBindable = !isBinded;
            destination.CanDownload = !destination.AvailableOffline && isLocked;
            destination.CanRemove = destination.AvailableOffline && isLocked && isCompleteness;

            if (destination.AvailableOffline && isBinded)
            {
                if (isCompleteness)
                {
                    destination.State = isLocked ? ContentItemStateEnum.OnDevice : ContentItemStateEnum.OnDeviceReadOnly;
                }
                else
                {
                    if (!isLocked)
                        destination.State = ContentItemStateEnum.Locked;
                    else if (destination.State != ContentItemStateEnum.Downloading)
                        destination.State = ContentItemStateEnum.Queued;
                }
            }
            else
            {
                destination.State = isLocked ? ContentItemStateEnum.Purchased : ContentItemStateEnum.PurchasedLocked;
            }
        }
    }
}
