/*
 * Hosts the HTTP API and SignalR in-process on a background task, and gives controllers static
 * helpers to reach the shared service and the caller's session. Start resets three signals and
 * launches the host. Once the host is running, the task sets the completion signal and blocks on
 * the stop signal, while GetStartupState waits for either outcome. Stop releases the task and
 * waits for the host to be disposed. Configure places the service in the Web API configuration
 * properties, and the static helpers read it back on each request.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.SelfHost;
using ContentService.Exceptions;
using ContentService.Portable.Entities;
using ContentService.WebApplication.Events;
using Microsoft.Owin.Cors;
using Microsoft.Owin.Hosting;
using Owin;

using ContentService.Controllers;
using System.ServiceModel;

namespace ContentService.WebApplication
{
    using AppMetrics;
    using ContentService.WebApplication.Properties;

    public class WebServer
    {
        /// <summary>
        /// Shared with every request through the configuration properties set in Configure; it also
        /// runs the scheduler and writes the host log.
        /// </summary>
        private readonly PelmeMex _service;
        /// <summary>
        /// Blocks the hosting task after startup. Stop sets it, which ends the using block and
        /// disposes the host.
        /// </summary>
        private readonly ManualResetEvent _stopSignal = new ManualResetEvent(false);
        /// <summary>
        /// Set once the host is listening. It is index 0 in GetStartupState, so it yields Success.
        /// </summary>
        private readonly ManualResetEvent _initCompletionSignal = new ManualResetEvent(false);
        /// <summary>
        /// Set when the hosting task catches any exception, whether during startup or while the
        /// host is being disposed.
        /// </summary>
        private readonly ManualResetEvent _initFailureSignal = new ManualResetEvent(false);
        /// <summary>
        /// The background hosting task, which is null until the first Start and completes after a
        /// stop or a failure.
        /// </summary>
        private Task _instance;

        private const string PeltenoObjectPropertyName = "pelteno";

        public WebServer(PelmeMex svc, Uri baseUri)
        {
            _service = svc;
            BaseUri = baseUri;
            _service.SetEventGenerator(new WebServerEventGenerator());
        }

        public Uri BaseUri { get; private set; }

        public void Start()
        {
            // Only a run that is still in progress blocks a new start, so a completed or failed
            // run can be started again on the same instance.
            if (_instance != null && !_instance.IsCompleted)
            {
                throw new InvalidOperationException("web application already started");
            }

            // The signals are reset before the task starts, so a state left over from an earlier
            // run cannot be read by GetStartupState for this one.
            _stopSignal.Reset();
            _initCompletionSignal.Reset();
            _initFailureSignal.Reset();

            _instance = Task.Run(() =>
            {
                try
                {
                    // WebApp.Start builds the pipeline through Configure and listens on BaseUri.
                    // Disposing its result at the end of the using block stops the listening.
                    using (WebApp.Start(new StartOptions(BaseUri.ToString()), Configure))
                    {
                        // The scheduler task is not awaited, so the host reports readiness without
                        // waiting for the scheduler to start.
                        _service.StartScheduler().ConfigureAwait(false);

                        _service.Log.Info("WebApp Started");
                        _initCompletionSignal.Set();
                        _stopSignal.WaitOne();

                        _service.Log.Info("WebApp Receive 'Stop' signal");
                    }
                }
                catch (Exception e)
                {
                    _service.Log.Error("WebApp failure {0}", e);
                    _initFailureSignal.Set();
                }
            });
        }

        public StartState GetStartupState()
        {
            // Waits with no timeout, so the caller blocks until the task either starts the host or
            // fails. WaitAny yields the lowest signalled index, so Success wins if both signals
            // are set.
            if (WaitHandle.WaitAny(new[] { _initCompletionSignal, _initFailureSignal }) == 0)
                return StartState.Success;
            return StartState.Failure;
        }
        
        public void Stop()
        {
            if (_instance == null) return;

            // Scheduler shutdown is not awaited, so it may still be running when Stop returns.
            _service.StopScheduler().ConfigureAwait(false);

            _stopSignal.Set();

            // Waiting after the signal makes sure the host has been disposed before Stop returns.
            // After a failed start the task is already complete and the wait is skipped.
            if (!_instance.IsCompleted)
                _instance.Wait();
        }

        private void Configure(IAppBuilder app)
        {
            // OWIN middleware runs in registration order, so CORS is registered first to cover
            // both the SignalR endpoints and Web API.
            app.UseCors(CorsOptions.AllowAll);            
            app.MapSignalR();

            var config = new HttpSelfHostConfiguration("http://localhost:60119");
            SetupRoutingTable(config);

            config.TransferMode = TransferMode.Streamed;
            config.MaxConcurrentRequests = 1000000000;
            // Properties is a concurrent dictionary. AddOrUpdate stores the service under the key
            // that GetServiceReference and GetSession read, replacing any value already there.
            config.Properties.AddOrUpdate(PeltenoObjectPropertyName, _service, (a, b) => _service);
            app.UseWebApi(config);
        }

        public enum StartState { Success, Failure }

        public static PelmeMex GetServiceReference(ApiController controller)
        {
            return GetServiceReference(controller.Configuration);
        }

        public static PelmeMex GetServiceReference(HttpConfiguration configuration)
        {
            object objService;
            // TryGetValue leaves objService null when the key is absent, and the as cast yields
            // null for a value of another type, so both cases end in 503.
            configuration.Properties.TryGetValue(PeltenoObjectPropertyName, out objService);
            var service = objService as PelmeMex;
            if (service == null)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
                {
                    ReasonPhrase = new ContentServiceException(Strings.ErrorPelmeMexIsUnavailable).CreatePackedServerMessage()
                });
            }

            return service;
        }

        /// <summary>
        /// Resolves the session for the request's access token. The checks in GetSession give 503
        /// when there is no service and 401 when the token is missing or invalid, and a null
        /// session becomes 403 here.
        /// </summary>
        internal static async Task<SessionContext> GetClientSessionContext(ApiController controller)
        {
            var session = await GetSession(controller);
            if (session == null)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Forbidden)
                {
                    ReasonPhrase = new ForbiddenContentServiceException(Strings.ErrorFormatAccessToSessionContextIsDenied).CreatePackedServerMessage()
                });
            }
            return session;
        }

        private static async Task<SessionContext> GetSession(ApiController controller)
        {
            object objService;
            controller.Configuration.Properties.TryGetValue(PeltenoObjectPropertyName, out objService);
            var service = objService as PelmeMex;
            if (service == null)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
                {
                    ReasonPhrase = new ContentServiceException(Strings.ErrorPelmeMexIsUnavailable).CreatePackedServerMessage()
                });
            }

            var request = controller.Request;
            // Contains is checked first because HttpHeaders.GetValues throws when the header is
            // absent.
            if (!request.Headers.Contains("X-Access-Token"))
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Unauthorized)
                {
                    ReasonPhrase = new AuthentificationContentServiceException(Strings.ErrorHeaderDoesNotContainAuthorizationInformation).CreatePackedServerMessage()
                });
            }

            // When the header is repeated, only its first value is checked and used.
            var token = request.Headers.GetValues("X-Access-Token").First();
            if (!service.IsTokenValid(token))
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Unauthorized)
                {
                    ReasonPhrase = new AuthentificationContentServiceException(Strings.ErrorTokenIsNotValid).CreatePackedServerMessage()
                });
            }

            var session = await service.GetSession(token);
            return session;
        }

        public static void SetupRoutingTable(HttpConfiguration config)
        {
            // Routes are cleared first, so calling this on a configuration that already has routes
            // leaves only this table.
            config.Routes.Clear();

            config.Routes.MapHttpRoute(
                   name: "AuthApi",
                   routeTemplate: "auth/token",
                   defaults: new { controller = "Auth" }
            );
            
            config.Routes.MapHttpRoute(
                name: "ConfigApi",
                routeTemplate: "api/config/{action}",
                defaults: new { controller = "ServiceConfig" },
                constraints: new { action = "(proxy|wget|cache_server)" }
            );
            config.Routes.MapHttpRoute(
                name: "MetricApi",
                routeTemplate: "api/state/{action}",
                defaults: new { controller = "Maintance" },
                constraints: new { action = "(metrics|downloads|invalidate_tokens|ping)" }
            );
            // Web API tries routes in registration order and takes the first match, so this
            // constrained route must come before ProfilesApi. The path api/profiles/me goes to
            // ProfilesMe, while api/profiles/42 fails the constraint and falls through to Profiles
            // with profileId 42.
            config.Routes.MapHttpRoute(
              name: "ProfilesMeApi",
              routeTemplate: "api/profiles/{action}",
              defaults: new { controller = "ProfilesMe" },
              constraints: new { action = "(me|signed)" }
            );
            config.Routes.MapHttpRoute(
                name: "ProfilesApi",
                routeTemplate: "api/profiles/{profileId}",
                defaults: new { controller = "Profiles", profileId = RouteParameter.Optional }
            );
            config.Routes.MapHttpRoute(
                name: "SoftwareKeysApi",
                routeTemplate: "api/softwarekeys/{keyNumber}",
                defaults: new { controller = "SoftwareKeys", keyNumber = RouteParameter.Optional }
            );
            config.Routes.MapHttpRoute(
                name: "SoftwareKeysDataApi",
                routeTemplate: "api/softwarekeys/{keyNumber}/{action}",
                defaults: new { controller = "SoftwareKeysData" },
                constraints: new { action = "(data)" }
            );
            config.Routes.MapHttpRoute(
                name: "LeasesApi",
                routeTemplate: "api/leases/{leaseId}",
                defaults: new { controller = "Leases", leaseId = RouteParameter.Optional }
            );
            
            config.Routes.MapHttpRoute(
                name: "LeasesLicenseApi",
                routeTemplate: "api/leases/{leaseId}/license/{keyNumber}",
                defaults: new { controller = "LeasesData" }
            );

            config.Routes.MapHttpRoute(
                name: "LeasesBatchLicenseApi",
                routeTemplate: "api/available_licenses",
                defaults: new { controller = "LeasesBatchData" }
           );

            config.Routes.MapHttpRoute(
                name: "LeasesDataApi",
                routeTemplate: "api/leases/{leaseId}/{action}",
                defaults: new { controller = "LeasesData" },
                constraints: new { action = "(bind|unbind)" }
            );
            
            config.Routes.MapHttpRoute(
                name: "CatalogApi",
                routeTemplate: "api/catalog/{catalogId}",
                defaults: new { controller = "Catalog", catalogId = RouteParameter.Optional }
            );
            // The path api/catalog/c1/cover matches here, because CatalogApi takes only one
            // segment after catalog. The path api/catalog/c1/bundles fails the cover constraint
            // and reaches BundlesApi, where the missing bundleId selects the listing overload.
            config.Routes.MapHttpRoute(
                name: "CatalogDataApi",
                routeTemplate: "api/catalog/{catalogId}/{action}",
                defaults: new { controller = "CatalogData" },
                constraints: new { action = "(cover)" }
            );
            config.Routes.MapHttpRoute(
                name: "BundlesApi",
                routeTemplate: "api/catalog/{catalogId}/bundles/{bundleId}",
                defaults: new { controller = "Bundles", bundleId = RouteParameter.Optional }
            );

            config.Routes.MapHttpRoute(
                name: "BundlesBatchApi",
                routeTemplate: "api/{action}",
                defaults: new { controller = "BundlesBatch" },
                constraints: new { action = "available_bundles|available_signatures" }
            );
            
            // The catch-all keeps slashes, so api/catalog/c1/bundles/b1/file_data/dir/a.txt gives
            // pathToFile dir/a.txt. The action list leaves out signature and signatures, which the
            // next two routes handle.
            config.Routes.MapHttpRoute(
                name: "BundleDataApi",
                routeTemplate: "api/catalog/{catalogId}/bundles/{bundleId}/{action}/{*pathToFile}",
                defaults: new { controller = "BundlesData", pathToFile = RouteParameter.Optional },
                constraints: new { action = "(info|files|file_data|file_info|range_test)" }
            );
            config.Routes.MapHttpRoute(
                name: "BundleSignatureDataApi",
                routeTemplate: "api/catalog/{catalogId}/bundles/{bundleId}/{action}/{keyNumber}",
                defaults: new { controller = "BundlesData" },
                constraints: new { action = "(signature)" }
            );
            config.Routes.MapHttpRoute(
                name: "BundleSignaturesApi",
                routeTemplate: "api/catalog/{catalogId}/bundles/{bundleId}/{action}",
                defaults: new { controller = "BundlesData" },
                constraints: new { action = "(signatures)" }
            );
            config.Routes.MapHttpRoute(
                    name: "EventsTrigger",
                    routeTemplate: "api/triggers/{action}",
                    defaults: new { controller = "Triggers" },
                    constraints: new { action = "(update_profile|activate_code|stop_download)" }
            );
            config.Routes.MapHttpRoute(
                    name: "Statistics",
                    routeTemplate: "api/stat/{action}",
                    defaults: new { controller = "StatUsageTracker" },
                    constraints: new { action = "(usage_start|usage_stop|vendor)" }
            );

            // The three Chat routes differ by action and by parameter name: messages binds an id,
            // the channel actions bind channelId, and force_update takes no segment after the
            // action.
            config.Routes.MapHttpRoute(
                name: "ChatChannelsMessagesAApi",
                routeTemplate: "api/chat/{action}/{id}",
                defaults: new { controller = "Chat", id = RouteParameter.Optional }
                , constraints: new { action = "(messages)" }
            );

            config.Routes.MapHttpRoute(
                name: "ChatChannelsMessagesBApi",
                routeTemplate: "api/chat/{action}/{channelId}",
                defaults: new { controller = "Chat", channelId = RouteParameter.Optional },
                constraints: new { action = "(get_channels|get_messages|set_track)" }
            );

            config.Routes.MapHttpRoute(
                name: "ChatChannelsMessagesCApi",
                routeTemplate: "api/chat/{action}",
                defaults: new { controller = "Chat", channelId = RouteParameter.Optional },
                constraints: new { action = "(force_update)" }
            );
        }    
    }
}
