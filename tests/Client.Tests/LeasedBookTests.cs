using System;
using System.Threading.Tasks;
using Client.Windows.Common.DataProviders;
using Client.Windows.Common.Services;
using MvvmCross.Platform;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The purchased-book job: in this project because it needs the service on
    /// http://localhost:60119 and the cloud stand-in that this collection starts.
    /// </summary>
    [Collection("Client")]
    public class LeasedBookTests : IClassFixture<ServiceFixture>
    {
        public LeasedBookTests(ServiceFixture service)
        {
        }

        [Fact]
        public async Task LeasedBookWithoutLicenceIsSentToItsDownloadPage()
        {
            var client = await ClientServiceTests.SignIn();
            await client.ProfileProvider.ForceUpdate(client.AuthorizationProvider.Profile.AccountId);
            await client.LeaseProvider.SetLeaseAvailable("lease-1", true);
            var data = Mvx.Resolve<IDataProviderService>();
            // As the shell does after sign-in (leases, bundles, licences and signatures cached),
            // until the service has downloaded the catalog's bundle.
            var artifacts = default(BundleInitializationArtifacts);
            for (var i = 0; i < 60 && artifacts.Bundle == null; i++)
            {
                await Task.Delay(i == 0 ? 0 : 2000);
                await data.ObbetroDataProvider.ResetState();
                artifacts = await data.ObbetroDataProvider.GetBundleArtifacts("catalog-1");
            }
            Assert.NotNull(artifacts.Bundle);
            Assert.Null(artifacts.License);

            var book = new Uri("lordarel://catalog/catalog-1/bundle/");
            var result = await data.GetProviderForResource(book).GetResourceInfo(book);

            Assert.Equal(ResourceResultStatus.Moved, result.Status);
            Assert.Equal("lordarel://download/catalog-1/", result.Address);
        }
    }
}
