using System;
using System.Net.Http;
using System.Threading.Tasks;
using Client.Core.Portable.Classes;
using Client.Core.Portable.Interfaces;
using Client.Core.Portable.Models;
using Client.Data.Classes;
using Client.Data.Interfaces;
using Client.DataProviders.Portable.Classes;
using Client.DataProviders.Portable.Classes.RestApi;
using Client.DataProviders.Portable.Exceptions;
using Client.REST;
using Client.REST.Exceptions;
using Client.Windows.Common;
using Client.Windows.Common.DataProviders;
using Client.Windows.Common.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Xunit;

namespace Client.Tests
{
    public class TestAppStart : MvxNavigatingObject, IMvxAppStart
    {
    }

    /// <summary>
    /// Client rules that need no running service.
    /// </summary>
    [Collection("Client")]
    public class ClientRulesTests
    {
        [Fact]
        public async Task SignedOutCollectionMovesToTheCloudSignIn()
        {
            // Compose first, so the services start from their initial registration, as the
            // signed-out case needs.
            CloudFixture.Compose();

            var provider = Mvx.Resolve<IDataProviderService>().GetProviderForResource(new Uri("lordarel://collection"));
            var result = await provider.GetResourceInfo(new Uri("lordarel://collection"));

            Assert.Equal(ResourceResultStatus.Moved, result.Status);
            // Only the prefix is checked, since the data= value is not fixed; logout=False is the
            // bool printed by ToString.
            Assert.StartsWith(System.Configuration.ConfigurationManager.AppSettings["IdRoot"] + "/oauth?redirectUrl=lordarel://entrance&logout=False&data=", result.Address);
            // The content client must be one shared instance: two resolves give the same object.
            Assert.Same(Mvx.Resolve<IContentClientService>(), Mvx.Resolve<IContentClientService>());
        }

        [Fact]
        public void RefusedSignInGivesNoCodeAndCatalogLinkKeepsItsCode()
        {
            var translator = new UriTranslator();

            // Assert.IsType checks the exact type and returns the cast result; a WRONG code gives
            // no entrance code.
            var refused = Assert.IsType<AuthUriTranslateResult>(translator.TranslateUri("lordarel://entrance?code=WRONG"));
            Assert.False(refused.SuccessEntraceCode);
            Assert.Null(refused.EntranceCode);

            // The catalog id comes from the segment after catalog/, and the code from the query
            // string.
            var catalog = Assert.IsType<CatalogWithAuthUriTranslateResult>(translator.TranslateUri("lordarel://catalog/cat-1/bundle/?code=c0de"));
            Assert.Equal("cat-1", catalog.CatalogId);
            Assert.Equal("c0de", catalog.EntranceCode);
        }

        private class NoCredentials : IUserCredentialsProvider
        {
            public UserCredentials GetCredentials(string userName) => null;
        }

        [Fact]
        public async Task PasswordSignInWithoutSavedCredentialsFailsAsSessionRefresh()
        {
            var rest = new RestService(new AppSettings { ServiceUri = "http://127.0.0.1:9" }, new InternalHttpResponseValidator());
            // With NoCredentials returning null for every user, TryAuthorize must fail with a
            // SessionRefreshException that wraps a NotFoundClientRestException.
            var keeper = new SessionKeeper(new AppState(null, null), new RestApiAuthProvider(rest, new AccountInfoStub()), new NoCredentials());

            var ex = await Assert.ThrowsAsync<SessionRefreshException>(() => keeper.TryAuthorize());
            Assert.IsType<NotFoundClientRestException>(ex.InnerException);
        }

        private class AccountInfoStub : Client.Data.Portable.IAccountInfo
        {
            public DalraRex.Account Account { get; set; }
        }
    }
}
