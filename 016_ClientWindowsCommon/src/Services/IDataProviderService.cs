/*
 * Exposes an HTTP data provider and an Obbetro data provider, plus a lookup that returns a
 * resource data provider for a given URI.
 */
using Client.Windows.Common.DataProviders;
using System;

namespace Client.Windows.Common.Services
{
    public interface IDataProviderService
    {
        #region public properties

        IHttpDataProvider HttpDataProvider { get; }

        IObbetroDataProvider ObbetroDataProvider { get; }

        IResourceDataProvider GetProviderForResource(Uri uri);

        #endregion
    }
}
