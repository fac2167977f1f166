// Stand-in for the SignalR 2 server's transport side (what MapSignalR installs): the persistent
// connection protocol at /signalr as Microsoft.AspNet.SignalR.Client 2.4.2 speaks it: negotiate,
// connect/reconnect over serverSentEvents or longPolling, poll, start, send (hub method calls),
// abort and ping. Each connection keeps a queue of hub messages; a transport delivers it as
// {"C":cursor,"M":[...]} (keep-alive "{}" on server-sent events). A connection without a transport
// for longer than the disconnect timeout is dropped and its hubs' OnDisconnected(false) is called.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR.Hosting
{
    internal class Connection
    {
        private readonly object _sync = new object();
        private readonly List<JToken> _pending = new List<JToken>();
        private long _cursor;
        private TaskCompletionSource<bool> _arrived = NewSignal();

        public Connection(string id, NameValueCollection query, Type[] hubs)
        {
            Id = id;
            Query = query;
            Hubs = hubs;
            LastSeen = DateTime.UtcNow;
        }

        public string Id { get; }
        public NameValueCollection Query { get; }
        public Type[] Hubs { get; }
        public int ActiveTransports;
        public DateTime LastSeen;
        public bool Aborted { get; private set; }

        private static TaskCompletionSource<bool> NewSignal()
        {
            return new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public void Enqueue(JToken message)
        {
            lock (_sync)
            {
                _pending.Add(message);
                _cursor++;
                Wake();
            }
        }

        public void Abort()
        {
            lock (_sync)
            {
                Aborted = true;
                Wake();
            }
        }

        private void Wake()
        {
            var signal = _arrived;
            _arrived = NewSignal();
            signal.TrySetResult(true);
        }

        /// <summary>The queued messages, waiting up to <paramref name="wait"/> for one; null if none came.</summary>
        public async Task<JObject> Take(TimeSpan wait)
        {
            Task arrived;
            lock (_sync)
            {
                if (_pending.Count > 0) return TakeQueued();
                if (Aborted) return null;
                arrived = _arrived.Task;
            }
            await Task.WhenAny(arrived, Task.Delay(wait)).ConfigureAwait(false);
            lock (_sync)
            {
                return _pending.Count > 0 ? TakeQueued() : null;
            }
        }

        private JObject TakeQueued()
        {
            var result = new JObject { ["C"] = Cursor, ["M"] = new JArray(_pending) };
            _pending.Clear();
            return result;
        }

        public string Cursor
        {
            get { lock (_sync) return _cursor.ToString(); }
        }
    }

    internal static class Connections
    {
        internal static readonly TimeSpan DisconnectTimeout = TimeSpan.FromSeconds(30);
        private static readonly ConcurrentDictionary<string, Connection> All = new ConcurrentDictionary<string, Connection>();
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings());
        private static readonly Timer Sweeper = new Timer(_ => Sweep(), null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));

        public static Connection Find(string id)
        {
            Connection connection;
            return id != null && All.TryGetValue(id, out connection) ? connection : null;
        }

        public static Connection Add(Connection connection)
        {
            return All.GetOrAdd(connection.Id, connection);
        }

        public static bool Remove(Connection connection)
        {
            Connection removed;
            return All.TryRemove(connection.Id, out removed);
        }

        public static void Send(Type hub, Func<Connection, bool> filter, string method, object[] args)
        {
            var message = new JObject
            {
                ["H"] = hub.Name,
                ["M"] = method,
                ["A"] = new JArray(args.Select(a => a == null ? JValue.CreateNull() : JToken.FromObject(a, Serializer)))
            };
            foreach (var connection in All.Values.Where(filter))
                connection.Enqueue(message);
        }

        internal static object ToObject(JToken token, Type type)
        {
            return token.ToObject(type, Serializer);
        }

        internal static JToken FromObject(object value)
        {
            return value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);
        }

        private static void Sweep()
        {
            var now = DateTime.UtcNow;
            foreach (var connection in All.Values)
            {
                if (Volatile.Read(ref connection.ActiveTransports) == 0 && now - connection.LastSeen > DisconnectTimeout && Remove(connection))
                {
                    connection.Abort();
                    var ignored = SignalRHandler.ForEachHub(connection, h => h.OnDisconnected(false));
                }
            }
        }
    }

    internal class SignalRHandler
    {
        private static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(110);
        private readonly string _path;

        public SignalRHandler(string path)
        {
            _path = path.TrimEnd('/');
        }

        public async Task Handle(HttpListenerContext context, Func<Task> next)
        {
            var path = context.Request.Url.AbsolutePath;
            if (!(path.Equals(_path, StringComparison.OrdinalIgnoreCase) || path.StartsWith(_path + "/", StringComparison.OrdinalIgnoreCase)))
            {
                await next().ConfigureAwait(false);
                return;
            }

            var request = context.Request;
            var query = request.QueryString;
            var form = new NameValueCollection();
            if (request.HasEntityBody)
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    form = HttpUtility.ParseQueryString(await reader.ReadToEndAsync().ConfigureAwait(false));
            }

            var action = path.Substring(_path.Length).Trim('/').ToLowerInvariant();
            var transport = query["transport"];
            var connection = Connections.Find(query["connectionToken"]);
            if (connection != null)
                connection.LastSeen = DateTime.UtcNow;

            switch (action)
            {
                case "negotiate":
                    // The token here is the bare connection id; SignalR 2 returns a protected
                    // token that ties the id to the user, and it rejects any token it cannot
                    // unprotect.
                    var id = Guid.NewGuid().ToString();
                    await WriteJson(context.Response, new JObject
                    {
                        ["Url"] = _path,
                        ["ConnectionToken"] = id,
                        ["ConnectionId"] = id,
                        ["KeepAliveTimeout"] = KeepAlive.TotalSeconds * 2,
                        ["DisconnectTimeout"] = Connections.DisconnectTimeout.TotalSeconds,
                        ["ConnectionTimeout"] = PollTimeout.TotalSeconds,
                        ["TryWebSockets"] = false,
                        ["ProtocolVersion"] = query["clientProtocol"] ?? "1.5",
                        ["TransportConnectTimeout"] = 5.0,
                        ["LongPollDelay"] = 0.0
                    }).ConfigureAwait(false);
                    return;
                case "ping":
                    await WriteJson(context.Response, new JObject { ["Response"] = "pong" }).ConfigureAwait(false);
                    return;
                case "connect":
                case "reconnect":
                case "poll":
                    if (connection == null)
                    {
                        var token = query["connectionToken"];
                        if (string.IsNullOrEmpty(token))
                        {
                            context.Response.StatusCode = 400;
                            return;
                        }
                        // Any non-empty token opens a connection in this stub, even one that was
                        // never negotiated; SignalR 2 refuses a token it cannot unprotect.
                        connection = Connections.Add(new Connection(token, query, ResolveHubs(query["connectionData"])));
                    }
                    // Only serverSentEvents and longPolling are served; webSockets and
                    // foreverFrame, which SignalR 2 also offers, get 400 here.
                    if (transport == "serverSentEvents")
                        await ServerSentEvents(context.Response, connection, action).ConfigureAwait(false);
                    else if (transport == "longPolling")
                        await LongPolling(context.Response, connection, action).ConfigureAwait(false);
                    else
                        context.Response.StatusCode = 400;
                    return;
                case "start":
                    await WriteJson(context.Response, new JObject { ["Response"] = "started" }).ConfigureAwait(false);
                    return;
                case "send":
                    if (connection == null)
                    {
                        context.Response.StatusCode = 400;
                        return;
                    }
                    await WriteJson(context.Response, await Invoke(connection, JObject.Parse(form["data"] ?? query["data"]))).ConfigureAwait(false);
                    return;
                case "abort":
                    if (connection != null && Connections.Remove(connection))
                    {
                        connection.Abort();
                        await ForEachHub(connection, h => h.OnDisconnected(true)).ConfigureAwait(false);
                    }
                    return;
                default:
                    context.Response.StatusCode = 404;
                    return;
            }
        }

        private static async Task ServerSentEvents(HttpListenerResponse response, Connection connection, string action)
        {
            response.ContentType = "text/event-stream";
            response.AddHeader("Cache-Control", "no-cache");
            response.SendChunked = true;
            Interlocked.Increment(ref connection.ActiveTransports);
            try
            {
                var output = response.OutputStream;
                await WriteEvent(output, "initialized").ConfigureAwait(false);
                // Reconnect calls no hub callback here; SignalR 2 calls OnReconnected, which this
                // stub's Hub lacks.
                if (action == "connect")
                {
                    await ForEachHub(connection, h => h.OnConnected()).ConfigureAwait(false);
                    await WriteEvent(output, InitMessage(connection)).ConfigureAwait(false);
                }

                while (!connection.Aborted)
                {
                    // A batch that has been taken is not kept, and the client's messageId is never
                    // read, so nothing is replayed after a reconnect; SignalR 2 resends from the
                    // messageId cursor.
                    var messages = await connection.Take(KeepAlive).ConfigureAwait(false);
                    await WriteEvent(output, messages == null ? "{}" : messages.ToString(Formatting.None)).ConfigureAwait(false);
                }
            }
            catch (Exception e) when (e is IOException || e is HttpListenerException || e is ObjectDisposedException)
            {
                // the client went away; the sweeper drops the connection if it does not come back
            }
            finally
            {
                connection.LastSeen = DateTime.UtcNow;
                Interlocked.Decrement(ref connection.ActiveTransports);
            }
        }

        private static async Task LongPolling(HttpListenerResponse response, Connection connection, string action)
        {
            if (action == "connect")
            {
                await ForEachHub(connection, h => h.OnConnected()).ConfigureAwait(false);
                await WriteJson(response, JObject.Parse(InitMessage(connection))).ConfigureAwait(false);
                return;
            }

            Interlocked.Increment(ref connection.ActiveTransports);
            try
            {
                var messages = await connection.Take(PollTimeout).ConfigureAwait(false);
                await WriteJson(response, messages ?? new JObject { ["C"] = connection.Cursor, ["M"] = new JArray() }).ConfigureAwait(false);
            }
            finally
            {
                connection.LastSeen = DateTime.UtcNow;
                Interlocked.Decrement(ref connection.ActiveTransports);
            }
        }

        private static string InitMessage(Connection connection)
        {
            return new JObject { ["C"] = connection.Cursor, ["S"] = 1, ["M"] = new JArray() }.ToString(Formatting.None);
        }

        /// <summary>A client's hub method call {"H":hub,"M":method,"A":[args],"I":id}: answered {"I":id,"R":result} or {"I":id,"E":error}.</summary>
        private static async Task<JObject> Invoke(Connection connection, JObject call)
        {
            var result = new JObject { ["I"] = call["I"] };
            try
            {
                // Hubs and their methods are matched by name only, here and in ResolveHubs;
                // SignalR 2 also honours the HubName and HubMethodName attributes.
                var hubType = connection.Hubs.First(t => string.Equals(t.Name, (string)call["H"], StringComparison.OrdinalIgnoreCase));
                var args = (JArray)call["A"] ?? new JArray();
                var method = hubType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .First(m => m.DeclaringType != typeof(Hub) && m.DeclaringType != typeof(object)
                                && string.Equals(m.Name, (string)call["M"], StringComparison.OrdinalIgnoreCase)
                                && m.GetParameters().Length == args.Count);
                var hub = CreateHub(hubType, connection);
                var value = method.Invoke(hub, method.GetParameters().Select((p, i) => Connections.ToObject(args[i], p.ParameterType)).ToArray());
                var task = value as Task;
                if (task != null)
                {
                    await task.ConfigureAwait(false);
                    value = task.GetType().IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null;
                }
                if (method.ReturnType != typeof(void) && method.ReturnType != typeof(Task))
                    result["R"] = Connections.FromObject(value);
            }
            catch (Exception e)
            {
                // The raw exception message goes to the client here; SignalR 2 sends a generic
                // error text unless detailed errors are enabled or a HubException is thrown.
                result["E"] = (e is TargetInvocationException ? e.InnerException : e).Message;
            }
            return result;
        }

        internal static async Task ForEachHub(Connection connection, Func<Hub, Task> call)
        {
            foreach (var hubType in connection.Hubs)
            {
                try
                {
                    await call(CreateHub(hubType, connection)).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("SignalR: hub " + hubType.Name + " failed: " + e);
                }
            }
        }

        private static Hub CreateHub(Type hubType, Connection connection)
        {
            // A hub needs a public parameterless constructor here; SignalR 2 builds hubs through
            // its dependency resolver, so constructor injection works there.
            var hub = (Hub)Activator.CreateInstance(hubType);
            hub.Context = new HubCallerContext(connection.Query, connection.Id);
            return hub;
        }

        private static Type[] ResolveHubs(string connectionData)
        {
            if (string.IsNullOrEmpty(connectionData)) return new Type[0];
            var names = JArray.Parse(connectionData).OfType<JObject>()
                .Select(o => (string)o.GetValue("name", StringComparison.OrdinalIgnoreCase)).ToList();
            var hubs = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
                .Where(t => typeof(Hub).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            return names.Select(n => hubs.FirstOrDefault(t => string.Equals(t.Name, n, StringComparison.OrdinalIgnoreCase))
                                     ?? throw new InvalidOperationException("'" + n + "' Hub could not be resolved."))
                .ToArray();
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
            catch (Exception)
            {
                return new Type[0];
            }
        }

        private static async Task WriteEvent(Stream output, string data)
        {
            var bytes = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
            await output.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
            await output.FlushAsync().ConfigureAwait(false);
        }

        private static async Task WriteJson(HttpListenerResponse response, JObject body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            response.ContentType = "application/json; charset=UTF-8";
            response.ContentLength64 = bytes.Length;
            await response.OutputStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
        }
    }
}
