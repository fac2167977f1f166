/*
 * Keeps a SignalR connection to the content service's event hub for one account and turns each
 * pushed hub message into a .NET event for the rest of the client. Start opens a connection whose
 * query string names the account, binds one handler per server message name, and then starts it.
 * Stop tears the connection down, and Start calls Stop first when one already exists, so at most
 * one connection is held. A mutex serialises Start and Stop over the shared connection field. Each
 * handler counts its message in AppMetrics on a new task and then raises its event, most of them
 * on the WPF UI thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalraRex;
using Microsoft.AspNet.SignalR.Client;
using Client.Data.Portable;
using System.Windows;
using Client.REST.Exceptions;

namespace Client.Windows.Common.ContentService
{
    internal class ContentServiceEventMonitor : IContentServiceEventMonitor
    {
        /// <summary>
        /// Hub name passed to CreateHubProxy; it has to match the hub name the server registers, or
        /// no messages reach the handlers.
        /// </summary>
        private const string ContentServiceEventHub = "WebServerEventHub";
        /// <summary>
        /// Current connection, or null before the first Start and after Stop; read and replaced
        /// only while _guard is held.
        /// </summary>
        private HubConnection _connection;

        /// <summary>
        /// Endpoint fixed at construction and reused for every new connection that Start creates.
        /// </summary>
        private string _signalrAddress;

        #region IContentServiceEventMonitor implementation

        /// <summary>
        /// DownloadError, CoverUpdated, LeaseAdded and ServicePong are raised on the task started
        /// for each message, not on the UI thread. Every other event here that has a bound handler
        /// is marshalled to the UI thread through the dispatcher.
        /// </summary>
        public event EventHandler<DownloadErrorEventArgs> DownloadError;
        public event EventHandler<CoverUpdatedEventArgs> CoverUpdated;

        /// <summary>
        /// Fed by the hub messages SoftwareKeyAdded and SoftwareKeyRemoved; the event names differ
        /// from the message names.
        /// </summary>
        public event EventHandler<KeyChangedEventArgs> KeyAdded;
        public event EventHandler<KeyChangedEventArgs> KeyRemoved;

        /// <summary>
        /// Lease events carry the whole array the server sent, so one notification can report
        /// several leases.
        /// </summary>
        public event EventHandler<LeaseChangedEventArgs> LeaseAdded;
        public event EventHandler<LeaseChangedEventArgs> LeaseRemoved;
        public event EventHandler<LeaseChangedEventArgs> LeaseChanged;

        /// <summary>
        /// Each bundle event carries a single Bundle, unlike the lease and chat events, which carry
        /// arrays.
        /// </summary>
        public event EventHandler<BundleChangedEventArgs> BundleAdded;
        public event EventHandler<BundleChangedEventArgs> BundleChanged;
        public event EventHandler<BundleChangedEventArgs> BundleRemoved;

        public event EventHandler<SignatureChangedEventArgs> SignatureAdded;
        public event EventHandler<SignatureChangedEventArgs> SignatureRemoved;

        public event EventHandler<LicenseChangedEventArgs> LicenseAdded;
        public event EventHandler<LicenseChangedEventArgs> LicenseRemoved;

        public event EventHandler<ChatChannelsChangedEventArgs> ChatChannelsAdded;
        public event EventHandler<ChatChannelsChangedEventArgs> ChatChannelsChanged;
        public event EventHandler<ChatChannelsChangedEventArgs> ChatChannelsRemoved;

        public event EventHandler<ChatMessagesChangedEventArgs> ChatMessagesAdded;
        public event EventHandler<ChatMessagesChangedEventArgs> ChatMessagesChanged;
        public event EventHandler<ChatMessagesChangedEventArgs> ChatMessagesRemoved;

        public event EventHandler<PostChangedEventArgs> PostAdded;
        public event EventHandler<PostChangedEventArgs> PostChanged;

        /// <summary>
        /// Raised with empty EventArgs when the hub sends Pong; there is no payload.
        /// </summary>
        public event EventHandler ServicePong;

        #endregion

        /// <summary>
        /// Serialises Start and Stop. A Mutex is owned by a thread and can be re-entered by it,
        /// which lets Start call Stop while holding it. Each WaitOne must be matched by a
        /// ReleaseMutex on the same thread, which the finally blocks ensure.
        /// </summary>
        private Mutex _guard = new Mutex();

        public ContentServiceEventMonitor(string signalrAddress)
        {
            _signalrAddress = signalrAddress;
        }

        /// <summary>
        /// Replaces any existing connection with a new one for accountId. A null accountId is not
        /// checked; interpolation turns it into an empty value, giving "AccountId=".
        /// </summary>
        public void Start(string accountId)
        {
            // Blocks while another thread is inside Start or Stop.
            this._guard.WaitOne();
            try
            {
                if (this._connection != null)
                {
                    // Stop takes _guard again, which succeeds at once because this thread already
                    // owns it. It disposes the old connection and sets _connection to null before
                    // the new one is assigned.
                    this.Stop();
                }

                // The account id travels as the query string, which is how the service knows whose
                // notifications to push. For "42" this yields "AccountId=42". The address already
                // ends in /signalr, so the default path is not appended again.
                this._connection = new HubConnection(_signalrAddress, $"AccountId={accountId}", false);
                // Proxy creation and handler binding must come before _connection.Start, because
                // the SignalR client does not allow hub proxies to be added to a connection that
                // has already started.
                IHubProxy hub = _connection.CreateHubProxy(ContentServiceEventMonitor.ContentServiceEventHub);
                BindEventHundlers(hub);

                // HubConnection.Start returns a Task that is not awaited, so this method returns
                // before the connection is established. Failures raised later by that task do not
                // reach the catch below, which only swallows exceptions thrown synchronously.
                _connection.Start();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Released in finally so that an exception in any step above cannot leave the
                // mutex held.
                this._guard.ReleaseMutex();
            }
        }

        /// <summary>
        /// Registers one handler per server message name. The strings and parameter types must
        /// match what the server sends, because SignalR dispatches by name and converts the
        /// arguments to these types. Each handler only queues a task and returns, so the hub
        /// callback does not wait for metrics or subscribers.
        /// </summary>
        private void BindEventHundlers(IHubProxy hub)
        {
            hub.On(@"Pong", () =>
            {
                Task.Factory.StartNew(() =>
                {
                    // The metric is counted before the subscriber check, so messages are counted
                    // even when nobody listens.
                    AppMetrics.MetricsAggregator.Increment("ServicePong");
                    if (ServicePong != null)
                    {
                        ServicePong.Invoke(this, new EventArgs());
                    }
                });
            });

            // Two arguments, catalogId then message, passed unchanged into DownloadErrorEventArgs;
            // the event is raised on the task thread.
            hub.On(@"DownloadError", (string catalogId, string message) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("DownloadError");

                    if (DownloadError != null)
                    {
                        DownloadError.Invoke(this, new DownloadErrorEventArgs(catalogId,message));
                    }
                });
            });

            // A single catalog id arrives; like DownloadError, the event is raised on the task
            // thread.
            hub.On(@"CoverUpdated", (string catalogId) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("CoverUpdated");

                    if (CoverUpdated != null)
                    {
                        CoverUpdated.Invoke(this, new CoverUpdatedEventArgs(catalogId));
                    }
                });
            });

            // Dispatcher.Invoke runs the subscriber on the WPF UI thread and blocks this task
            // until it returns. It depends on Application.Current being set, as it is in a running
            // WPF application.
            hub.On(@"SoftwareKeyAdded", (string number) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("SoftwareKeyAdded");

                    if (KeyAdded != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            KeyAdded.Invoke(this, new KeyChangedEventArgs(number)));
                });
            });

            hub.On(@"SoftwareKeyRemoved", (string number) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("SoftwareKeyRemoved");

                    if (KeyRemoved != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            KeyRemoved.Invoke(this, new KeyChangedEventArgs(number)));
                });
            });

            // Unlike the other two lease messages, LeaseAdded is raised directly on the task
            // thread without the dispatcher.
            hub.On(@"LeaseAdded", (Lease[] leases) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("LeaseAdded");

                    if (LeaseAdded != null)
                        LeaseAdded.Invoke(this, new LeaseChangedEventArgs(leases));
                });
            });

            hub.On(@"LeaseChanged", (Lease[] leases) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("LeaseChanged");

                    if (LeaseChanged != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            LeaseChanged.Invoke(this, new LeaseChangedEventArgs(leases)));
                });
            });

            hub.On(@"LeaseRemoved", (Lease[] leases) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("LeaseRemoved");

                    if (LeaseRemoved != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            LeaseRemoved.Invoke(this, new LeaseChangedEventArgs(leases)));
                });
            });

            // Four arguments with leaseId first, in the same order LicenseChangedEventArgs
            // expects.
            hub.On(@"LicenseAdded", (string leaseId, string catalogId, string keyNumber, byte[] body) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("LicenseAdded");

                    if (LicenseAdded != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            LicenseAdded.Invoke(this, new LicenseChangedEventArgs(leaseId, catalogId, keyNumber, body)));
                });
            });

            // Removal sends no body, so the args are built with Body null, and subscribers have to
            // allow for that.
            hub.On(@"LicenseRemoved", (string leaseId, string catalogId, string keyNumber) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("LicenseRemoved");

                    if (LicenseRemoved != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            LicenseRemoved.Invoke(this, new LicenseChangedEventArgs(leaseId, catalogId, keyNumber, null)));
                });
            });

            // Signature messages put catalogId first, the same order SignatureChangedEventArgs
            // takes.
            hub.On(@"SignatureAdded", (string catalogId, string bundleId, string keyNumber, byte[] body) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("SignatureAdded");

                    if (SignatureAdded != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            SignatureAdded.Invoke(this, new SignatureChangedEventArgs(catalogId, bundleId, keyNumber, body)));
                });
            });

            // Removal sends three arguments; Body is passed as null.
            hub.On(@"SignatureRemoved", (string catalogId, string bundleId, string keyNumber) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("SignatureRemoved");

                    if (SignatureRemoved != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            SignatureRemoved.Invoke(this, new SignatureChangedEventArgs(catalogId, bundleId, keyNumber, null)));
                });
            });

            // BundleChangedEventArgs reads bundle.Catalog.Id. A bundle arriving without a Catalog
            // therefore throws inside the dispatcher call, and BundleAdded is not raised for it.
            hub.On(@"BundleAdded", (Bundle bundle) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("BundleAdded");

                    if (BundleAdded != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            BundleAdded.Invoke(this, new BundleChangedEventArgs(bundle)));
                });
            });

            hub.On(@"BundleRemoved", (Bundle bundle) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("BundleRemoved");

                    if (BundleRemoved != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            BundleRemoved.Invoke(this, new BundleChangedEventArgs(bundle)));
                });
            });

            hub.On(@"BundleChanged", (Bundle bundle) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("BundleChanged");

                    if (BundleChanged != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            BundleChanged.Invoke(this, new BundleChangedEventArgs(bundle)));
                });
            });

            // Chat channel messages deliver arrays that go to subscribers exactly as received.
            hub.On(@"ChatChannelsAdded", (Channel[] channels) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("ChatChannelsAdded");

                    if (ChatChannelsAdded != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            ChatChannelsAdded.Invoke(this, new ChatChannelsChangedEventArgs(channels)));
                });
            });

            hub.On(@"ChatChannelsChanged", (Channel[] channels) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("ChatChannelsChanged");

                    if (ChatChannelsChanged != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            ChatChannelsChanged.Invoke(this, new ChatChannelsChangedEventArgs(channels)));
                });
            });

            hub.On(@"ChatChannelsRemoved", (Channel[] channels) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("ChatChannelsRemoved");

                    if (ChatChannelsRemoved != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            ChatChannelsRemoved.Invoke(this, new ChatChannelsChangedEventArgs(channels)));
                });
            });


            // Chat message events follow the same pattern as the channel events, handing over the
            // received ChannelMessage array on the UI thread.
            hub.On(@"ChatMessagesAdded", (ChannelMessage[] messages) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("ChatMessagesAdded");

                    if (ChatMessagesAdded != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            ChatMessagesAdded.Invoke(this, new ChatMessagesChangedEventArgs(messages)));
                });
            });

            hub.On(@"ChatMessagesChanged", (ChannelMessage[] messages) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("ChatMessagesChanged");

                    if (ChatMessagesChanged != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            ChatMessagesChanged.Invoke(this, new ChatMessagesChangedEventArgs(messages)));
                });
            });

            hub.On(@"ChatMessagesRemoved", (ChannelMessage[] messages) =>
            {
                Task.Factory.StartNew(() =>
                {
                    AppMetrics.MetricsAggregator.Increment("ChatMessagesRemoved");

                    if (ChatMessagesRemoved != null)
                        Application.Current.Dispatcher.Invoke(() =>
                            ChatMessagesRemoved.Invoke(this, new ChatMessagesChangedEventArgs(messages)));
                });
            });
        }

        /// <summary>
        /// Stops and disposes the current connection, if any, and clears the field so that a later
        /// Start builds a new one. With no connection, it only takes and releases the mutex.
        /// </summary>
        public void Stop()
        {
            this._guard.WaitOne();

            try
            {
                if (this._connection != null)
                {
                    try
                    {
                        // Waits up to 5000 ms for the stop. A TimeoutException is ignored so that
                        // disposal and clearing of the field still happen.
                        this._connection.Stop(TimeSpan.FromMilliseconds(5000));
                    }
                    catch (TimeoutException)
                    {
                        // Nothing to do
                    }
                    // Disposal and clearing run whether the stop finished in time or timed out.
                    this._connection.Dispose();
                    this._connection = null;
                }
            }
            finally
            {
                this._guard.ReleaseMutex();
            }

        }
    }
}
