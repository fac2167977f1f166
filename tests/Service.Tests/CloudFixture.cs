using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CloudApi;
using DalraRex;
using PelmeMex;
using Portable.Core.Models;

namespace Service.Tests
{
    /// <summary>
    /// The cloud stand-in on the port of the App.config roots, seeded from its data folder.
    /// </summary>
    public sealed class CloudFixture : IDisposable
    {
        public const string AccountId = "account-1";
        public readonly CloudApiServer Server;

        public CloudFixture()
        {
            var port = new Uri(ConfigurationManager.AppSettings["IdRoot"]).Port;
            Server = new CloudApiServer(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloud-data"));
            Server.Start();
        }

        /// <summary>
        /// A cloud token as the client gets it (browser sign-in, code, token).
        /// </summary>
        public static async Task<AccessToken> SignIn()
        {
            var auth = ObbetroApi.GetAuthApi();
            var session = await auth.OpenSession("reader@example.test", "reader-pass");
            return await auth.GetAccessToken(await auth.GetAuthCode(session, "<client-id>"), "<client-id>", "<client-secret>");
        }

        /// <summary>
        /// Registers the profile and signs it in, as 016 ContentServiceClient does; returns the session token.
        /// </summary>
        internal static async Task<string> RegisterProfile(ContentService.PelmeMex service)
        {
            var cloudToken = await SignIn();
            var profiles = await service.Controllers.GetProfilesController();
            await profiles.Post(new PostProfileRequest
            {
                AccountId = AccountId, ObbetroToken = cloudToken, ClientSecret = "<client-secret>", ClientId = "<client-id>",
                AuthorizationInfo = new AuthStub { Type = Portable.Core.Enums.AuthorizationType.None }
            });
            var auth = await service.Controllers.GetAuthController();
            return (await auth.Post(new PostAuthorizationRequest { AccountId = AccountId, ObbetroToken = cloudToken })).Token;
        }

        public void Dispose() => Server.Dispose();
    }
}
