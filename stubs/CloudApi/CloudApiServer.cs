// STAND-IN: a small working replacement for the remote cloud API that 003 PelmeMex (ObbetroApiRouting) addresses under
// its five roots (id + OAuth, distribution, storage, statistics, social), which cannot be had here. It serves only the
// routes that the content service and the client libraries call, on one port, each root under its own path prefix:
//   IdRoot = http://127.0.0.1:P/id, DistributionRoot = .../ds/api, StorageRoot = .../storage/api,
//   StatRoot = .../stats/api, SocialRoot = .../social/api.
// State is kept in memory, seeded from the JSON files of the data folder (002 DalraRex models); the data of a key that it
// creates is a file in a temporary folder, removed when it stops. It also stands for the licence server: every licence
// and signature request is refused (403). Its browser sign-in page is a plain stand-in.
// Start: mono CloudApi.exe --port P --data DIR
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Client.REST.Exceptions;
using DalraRex;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelmeMex.Requests;

namespace CloudApi
{
    /// <summary>A user of the data set with the login and password that local sign-in checks.</summary>
    public class SeedUser
    {
        [JsonProperty("login")] public string Login { get; set; }
        [JsonProperty("password")] public string Password { get; set; }
        [JsonProperty("user")] public User User { get; set; }
    }

    public class CloudApiServer : IDisposable
    {
        class CloudError : Exception
        {
            public readonly int Status;
            public readonly string Code;
            public CloudError(int status, string code, string message) : base(message) { Status = status; Code = code; }
        }

        class Request
        {
            public HttpListenerContext Context;
            public string Method;
            public string Path;
            public Dictionary<string, string> Query;
            public string Body;
            public string Header(string name) => Context.Request.Headers[name];
            public T Read<T>() => JsonConvert.DeserializeObject<T>(Body ?? string.Empty);
            public string BaseUrl => Context.Request.Url.GetLeftPart(UriPartial.Authority);
        }

        static readonly JsonSerializerSettings Json = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        readonly object _sync = new object();
        readonly HttpListener _listener = new HttpListener();
        readonly string _dataDir;
        readonly string _keyDir = Path.Combine(Path.GetTempPath(), "cloudapi-keys-" + NewId());   // the created keys' data
        Thread _loop;
        DateTime _lastNow = DateTime.MinValue;

        readonly List<SeedUser> _users;
        readonly List<Account> _accounts;
        readonly Dictionary<string, Catalog> _catalogs;
        readonly List<Lease> _leases;
        readonly List<SoftwareKey> _keys;
        readonly List<Bundle> _bundles;
        readonly Dictionary<string, StorageFile> _files;
        readonly List<PackageCode> _packageCodes;
        readonly List<Channel> _channels;
        readonly List<ChannelMessage> _messages;
        readonly Dictionary<string, ApplicationVersion[]> _applications;

        readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();   // session id -> user id
        readonly Dictionary<string, string> _codes = new Dictionary<string, string>();      // auth code -> user id
        readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();     // access token -> user id
        readonly Dictionary<string, AccessToken> _refresh = new Dictionary<string, AccessToken>(); // refresh token -> its token pair
        readonly Dictionary<string, string> _refreshUser = new Dictionary<string, string>();

        /// <summary>Usage logs received by the statistics root, with the account that sent each.</summary>
        public readonly List<KeyValuePair<string, CatalogUsageLog>> CatalogUsage = new List<KeyValuePair<string, CatalogUsageLog>>();
        public readonly List<VendorUsageLog> VendorUsage = new List<VendorUsageLog>();

        public CloudApiServer(int port, string dataDir)
        {
            _dataDir = Path.GetFullPath(dataDir);
            _users = Load<List<SeedUser>>("users.json");
            _accounts = Load<List<Account>>("accounts.json");
            _catalogs = Load<List<Catalog>>("catalogs.json").ToDictionary(c => c.Id);
            _leases = Load<List<Lease>>("leases.json");
            _keys = Load<List<SoftwareKey>>("keys.json");
            _bundles = Load<List<Bundle>>("bundles.json");
            _files = Load<List<StorageFile>>("files.json").ToDictionary(f => f.ResourceId);
            _packageCodes = Load<List<PackageCode>>("packagecodes.json");
            _channels = Load<List<Channel>>("channels.json");
            _messages = Load<List<ChannelMessage>>("messages.json");
            _applications = Load<Dictionary<string, ApplicationVersion[]>>("applications.json");
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
        }

        T Load<T>(string name) where T : new()
        {
            var path = Path.Combine(_dataDir, name);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T() : new T();
        }

        public static int Main(string[] args)
        {
            int port = 5080;
            string data = "data";
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") data = args[++i];
            }
            using (var server = new CloudApiServer(port, data))
            {
                server.Start();
                Console.WriteLine("Cloud API stand-in on http://127.0.0.1:{0}/ (id, ds/api, storage/api, stats/api, social/api), data {1}", port, server._dataDir);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }

        public void Start()
        {
            _listener.Start();
            _loop = new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = _listener.GetContext(); }
                    catch (Exception) { break; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                }
            }) { IsBackground = true };
            _loop.Start();
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
            if (Directory.Exists(_keyDir)) Directory.Delete(_keyDir, true);
        }

        void Handle(HttpListenerContext ctx)
        {
            var response = ctx.Response;
            try
            {
                var raw = ctx.Request.RawUrl;
                int q = raw.IndexOf('?');
                var req = new Request
                {
                    Context = ctx,
                    Method = ctx.Request.HttpMethod,
                    Path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q)).Trim('/'),
                    Query = ParseQuery(q < 0 ? string.Empty : raw.Substring(q + 1))
                };
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    req.Body = reader.ReadToEnd();
                object result;
                lock (_sync)
                    result = Route(req);
                if (result is FileInfo file)
                {
                    response.ContentType = "application/octet-stream";
                    response.ContentLength64 = file.Length;
                    using (var stream = file.OpenRead())
                        stream.CopyTo(response.OutputStream);
                }
                else if (result is Uri redirect)
                {
                    response.StatusCode = 302;
                    response.AddHeader("Location", redirect.OriginalString);
                }
                else if (result == null)
                {
                    response.StatusCode = 204;
                }
                else
                {
                    var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result, Json));
                    response.ContentType = "application/json; charset=utf-8";
                    response.ContentLength64 = bytes.Length;
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception e)
            {
                var error = e as CloudError ?? (e is JsonException ? new CloudError(400, "BAD_REQUEST", e.Message) : new CloudError(500, "INTERNAL", e.Message));
                try
                {
                    response.StatusCode = error.Status;
                    // Packed as 014 RestExceptionConverter reads it: Base64 of UTF-16 "code:message".
                    response.StatusDescription = RestExceptionConverter.CreatePackedMessageWithError(error.Message, error.Code);
                }
                catch (ObjectDisposedException) { }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (var part in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                var name = eq < 0 ? part : part.Substring(0, eq);
                result[Uri.UnescapeDataString(name)] = eq < 0 ? string.Empty : Uri.UnescapeDataString(part.Substring(eq + 1));
            }
            return result;
        }

        /// <summary>Matches "a/{}/b" against a path; each {} takes one segment.</summary>
        static bool Is(Request req, string method, string pattern, out string[] args)
        {
            args = null;
            if (req.Method != method) return false;
            var p = pattern.Split('/');
            var s = req.Path.Split('/');
            if (p.Length != s.Length) return false;
            var found = new List<string>();
            for (int i = 0; i < p.Length; i++)
            {
                if (p[i] == "{}") found.Add(s[i]);
                else if (p[i] != s[i]) return false;
            }
            args = found.ToArray();
            return true;
        }

        static CloudError NotFound(string what) => new CloudError(404, "NOT_FOUND", what + " not found");

        object Route(Request r)
        {
            string[] a;
            // id root (also the OAuth root)
            if (Is(r, "POST", "id/api/auth/local", out a)) return AuthLocal(r.Read<PostAuthLocal>());
            if (Is(r, "POST", "id/api/oauth/code", out a)) return AuthCode(r.Header("X-Session-Id"));
            if (Is(r, "POST", "id/api/oauth/token", out a)) return Token(r.Read<PostAccessToken>());
            if (Is(r, "GET", "id/api/users/me", out a)) return UserOf(r);
            if (Is(r, "GET", "id/api/users/me/accounts", out a)) return AccountsOf(UserOf(r)).ToArray();
            if (Is(r, "GET", "id/api/users/me/signed", out a)) { var u = UserOf(r); return string.Format("{0} ({1})", u.Nickname, u.Id); }
            if (Is(r, "GET", "id/api/public/applications/{}/versions", out a)) return Versions(r, a[0]);
            if (Is(r, "GET", "id/oauth", out a)) return SignInPage(r);
            // distribution root
            if (Is(r, "GET", "ds/api/client/leases", out a)) { var acc = AccountOf(r); return _leases.Where(l => l.Owner.Id == acc.Id).Select(l => Expand(l, r)).ToArray(); }
            if (Is(r, "GET", "ds/api/client/leases/{}", out a)) return Expand(LeaseOf(AccountOf(r), a[0]), r);
            if (Is(r, "POST", "ds/api/client/leases/{}/bind", out a)) return Bind(r, a[0], true);
            if (Is(r, "POST", "ds/api/client/leases/{}/unbind", out a)) return Bind(r, a[0], false);
            if (Is(r, "POST", "ds/api/client/leases/{}/license", out a)) { LeaseOf(AccountOf(r), a[0]); throw Refused(); }
            if (Is(r, "GET", "ds/api/client/keys", out a)) { AccountOf(r); var u = UserOf(r); return _keys.Where(k => k.User?.Id == u.Id).ToArray(); }
            if (Is(r, "GET", "ds/api/client/keys/{}", out a)) { AccountOf(r); return KeyOf(UserOf(r), k => k.Id == a[0]); }
            if (Is(r, "POST", "ds/api/client/keys", out a)) return CreateKey(r);
            if (Is(r, "POST", "ds/api/packagecodes/activate", out a)) return Activate(r);
            if (Is(r, "GET", "ds/api/public/catalog/{}/bundles", out a)) return CatalogBundles(a[0]);
            if (Is(r, "POST", "ds/api/public/catalog/{}/bundles/{}/signature", out a)) throw Refused();
            // storage root
            if (Is(r, "GET", "storage/api/files/{}", out a)) { AccountOf(r); return FileInfoOf(r, a[0]); }
            if (Is(r, "GET", "storage/api/files/{}/shared/torrent", out a)) return Torrent(r, a[0]);
            if (Is(r, "GET", "storage/api/files/{}/shared/data", out a)) return LocalFile(a[0]);
            // statistics root
            if (Is(r, "POST", "stats/api/usage/catalog/batch", out a))
            {
                var acc = AccountOf(r);
                CatalogUsage.AddRange(r.Read<CatalogUsageLog[]>().Select(l => new KeyValuePair<string, CatalogUsageLog>(acc.Id, l)));
                return null;
            }
            if (Is(r, "POST", "stats/api/public/usage/vendor", out a)) { VendorUsage.Add(r.Read<VendorUsageLog>()); return null; }
            // social root
            if (Is(r, "GET", "social/api/channels", out a)) { var acc = AccountOf(r); var u = UserOf(r); return _channels.Where(c => Member(c, acc, u)).ToArray(); }
            if (Is(r, "GET", "social/api/channelMessages", out a)) return Messages(r);
            if (Is(r, "POST", "social/api/channelMessages/bulk", out a)) return Bulk(r);
            throw NotFound("route " + r.Method + " /" + r.Path);
        }

        static CloudError Refused() => new CloudError(403, "LICENSE_REFUSED", "the licence server refuses every licence and signature request");

        DateTime Now()
        {
            // Strictly increasing, so "updatedAt greater than the last seen" never misses a change.
            var now = DateTime.UtcNow;
            if (now <= _lastNow) now = _lastNow.AddTicks(1);
            return _lastNow = now;
        }

        static string NewId() => Guid.NewGuid().ToString("N");

        // ---- id / OAuth ----

        SessionRef AuthLocal(PostAuthLocal body)
        {
            var seed = _users.FirstOrDefault(u => body != null && u.Login == body.Login && u.Password == body.Password);
            if (seed == null) throw new CloudError(401, "WRONG_CREDENTIALS", "wrong login or password");
            var session = new SessionRef { Id = NewId() };
            _sessions[session.Id] = seed.User.Id;
            return session;
        }

        CodeRef AuthCode(string sessionId)
        {
            string userId;
            if (sessionId == null || !_sessions.TryGetValue(sessionId, out userId)) throw new CloudError(401, "NO_SESSION", "no or an unknown session");
            return NewCode(userId);
        }

        CodeRef NewCode(string userId)
        {
            var code = new CodeRef { Value = NewId() };
            _codes[code.Value] = userId;
            return code;
        }

        AccessToken Token(PostAccessToken body)
        {
            string userId;
            if (body?.GrantType == "code")
            {
                if (body.Code == null || !_codes.TryGetValue(body.Code, out userId)) throw new CloudError(401, "WRONG_CODE", "unknown or used code");
                _codes.Remove(body.Code);
            }
            else if (body?.GrantType == "refreshToken")
            {
                AccessToken old;
                if (body.RefreshToken == null || !_refresh.TryGetValue(body.RefreshToken, out old) || old.RefreshTokenExpirationDate < DateTime.UtcNow)
                    throw new CloudError(401, "WRONG_REFRESH_TOKEN", "unknown, used or expired refresh token");
                userId = _refreshUser[body.RefreshToken];
                _refresh.Remove(body.RefreshToken);
                _refreshUser.Remove(body.RefreshToken);
                _tokens.Remove(old.Value);
            }
            else throw new CloudError(400, "WRONG_GRANT_TYPE", "grantType must be code or refreshToken");
            var token = new AccessToken { Value = NewId(), RefreshToken = NewId(), RefreshTokenExpirationDate = DateTime.UtcNow.AddDays(30) };
            _tokens[token.Value] = userId;
            _refresh[token.RefreshToken] = token;
            _refreshUser[token.RefreshToken] = userId;
            return token;
        }

        User UserOf(Request r)
        {
            string userId, token = r.Header("X-Access-Token");
            if (token == null || !_tokens.TryGetValue(token, out userId)) throw new CloudError(401, "WRONG_TOKEN", "no or a wrong access token");
            return _users.First(u => u.User.Id == userId).User;
        }

        IEnumerable<Account> AccountsOf(User user) =>
            _accounts.Where(acc => acc.User?.Id == user.Id || (acc.Admins != null && acc.Admins.Contains(user.Id)));

        /// <summary>The X-Account of a client call: it must be one of the token user's accounts.</summary>
        Account AccountOf(Request r)
        {
            var user = UserOf(r);
            var id = r.Header("X-Account");
            var account = AccountsOf(user).FirstOrDefault(acc => acc.Id == id);
            if (account == null) throw new CloudError(403, "WRONG_ACCOUNT", "the account is not the user's");
            return account;
        }

        ApplicationVersion[] Versions(Request r, string appId)
        {
            ApplicationVersion[] versions;
            if (!_applications.TryGetValue(appId, out versions)) throw NotFound("application " + appId);
            // A relative url in the data names a file of the storage root of this stand-in.
            return versions.Select(v =>
            {
                var copy = Clone(v);
                if (copy.Url != null && !copy.Url.Contains("://")) copy.Url = r.BaseUrl + "/storage/api/" + copy.Url;
                return copy;
            }).ToArray();
        }

        /// <summary>The browser sign-in page: signs the first seeded user in and sends the browser back with a fresh code.</summary>
        Uri SignInPage(Request r)
        {
            string redirectUrl;
            if (!r.Query.TryGetValue("redirectUrl", out redirectUrl) || string.IsNullOrEmpty(redirectUrl)) throw new CloudError(400, "NO_REDIRECT", "redirectUrl is missing");
            if (_users.Count == 0) throw new CloudError(401, "NO_USER", "no user to sign in");
            var code = NewCode(_users[0].User.Id);
            return new Uri(redirectUrl + (redirectUrl.Contains("?") ? "&" : "?") + "code=" + code.Value, UriKind.RelativeOrAbsolute);
        }

        // ---- distribution ----

        static T Clone<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, Json));

        Catalog CatalogOf(string id)
        {
            Catalog catalog;
            if (id == null || !_catalogs.TryGetValue(id, out catalog)) throw NotFound("catalog " + id);
            return catalog;
        }

        Lease LeaseOf(Account account, string id)
        {
            var lease = _leases.FirstOrDefault(l => l.Id == id && l.Owner.Id == account.Id);
            if (lease == null) throw NotFound("lease " + id);
            return lease;
        }

        /// <summary>A lease as sent: with ?extend=catalog its full catalog, with keys its full keys, else their ids.</summary>
        Lease Expand(Lease lease, Request r)
        {
            string extendValue;
            var extend = r.Query.TryGetValue("extend", out extendValue) ? extendValue.Split(',') : new string[0];
            var copy = Clone(lease);
            if (extend.Contains("catalog")) copy.Catalog = CatalogOf(lease.Catalog.Id);
            copy.Keys = (lease.Keys ?? new SoftwareKey[0])
                .Select(k => extend.Contains("keys") ? _keys.First(key => key.Id == k.Id) : new SoftwareKey { Id = k.Id }).ToArray();
            return copy;
        }

        SoftwareKey KeyOf(User user, Func<SoftwareKey, bool> which)
        {
            var key = _keys.FirstOrDefault(k => k.User?.Id == user.Id && which(k));
            if (key == null) throw NotFound("key");
            return key;
        }

        Lease Bind(Request r, string leaseId, bool bind)
        {
            var lease = LeaseOf(AccountOf(r), leaseId);
            var number = r.Read<PostKeyNumber>()?.KeyNumber;
            var key = KeyOf(UserOf(r), k => k.Number == number);
            var keys = (lease.Keys ?? new SoftwareKey[0]).ToList();
            bool bound = keys.Any(k => k.Id == key.Id);
            if (bind && !bound)
            {
                if (lease.MaxKeys > 0 && keys.Count >= lease.MaxKeys) throw new CloudError(403, "MAX_KEYS", "the lease has its maximum number of keys");
                keys.Add(new SoftwareKey { Id = key.Id });
            }
            else if (!bind)
            {
                if (!bound) throw NotFound("key " + number + " on lease " + leaseId);
                keys.RemoveAll(k => k.Id == key.Id);
            }
            lease.Keys = keys.ToArray();
            return Expand(lease, r);
        }

        /// <summary>A key of the given device, its body a storage file of random bytes standing for the key material.</summary>
        SoftwareKey CreateKey(Request r)
        {
            AccountOf(r);
            var user = UserOf(r);
            var body = r.Read<PostKeyData>();
            if (string.IsNullOrEmpty(body?.DeviceId)) throw new CloudError(400, "NO_DEVICE", "deviceId is missing");
            var key = new SoftwareKey
            {
                Id = NewId(),
                Number = (_keys.Count + 1).ToString("D8"),
                DeviceId = body.DeviceId,
                DeviceName = body.DeviceName,
                User = new User { Id = user.Id, Nickname = user.Nickname },
                Body = "res-key-" + NewId()
            };
            var data = new byte[256];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(data);
            Directory.CreateDirectory(_keyDir);
            var path = Path.Combine(_keyDir, key.Body);
            File.WriteAllBytes(path, data);
            _files[key.Body] = new StorageFile { ResourceId = key.Body, Name = key.Number + ".key", Path = path, Type = "application/octet-stream" };
            _keys.Add(key);
            return key;
        }

        PackageCode Activate(Request r)
        {
            var account = AccountOf(r);
            var user = UserOf(r);
            var code = r.Read<PostActivationCode>()?.Code;
            var packageCode = _packageCodes.FirstOrDefault(p => p.Code == code);
            if (packageCode == null) throw NotFound("package code");
            if (packageCode.ActivatedUser != null) throw new CloudError(403, "CODE_USED", "the package code is already activated");
            var now = Now();
            packageCode.Status = "activated";
            packageCode.ActivatedUser = new User { Id = user.Id, Nickname = user.Nickname };
            packageCode.ActivationTime = now;
            var package = packageCode.Package;
            foreach (var item in package.CatalogItems ?? new Catalog[0])
            {
                var catalog = CatalogOf(item.Id);
                _leases.Add(new Lease
                {
                    Id = NewId(),
                    Owner = new Account { Id = account.Id },
                    Sn = _leases.Count + 1,
                    User = new User { Id = user.Id },
                    Catalog = new Catalog { Id = catalog.Id },
                    Library = package.Library,
                    Keys = new SoftwareKey[0],
                    MaxKeys = catalog.MaxKeys,
                    CreationDate = now,
                    BeginDate = now,
                    ExpirationDate = package.ExpirationDate == DateTime.MinValue ? (DateTime?)null : package.ExpirationDate,
                    IsActive = true
                });
            }
            var answer = Clone(packageCode);
            answer.Package.CatalogItems = (package.CatalogItems ?? new Catalog[0]).Select(c => CatalogOf(c.Id)).ToArray();
            return answer;
        }

        Bundle[] CatalogBundles(string catalogId)
        {
            var catalog = CatalogOf(catalogId);
            return _bundles.Where(b => b.Catalog?.Id == catalogId).Select(b => { var copy = Clone(b); copy.Catalog = catalog; return copy; }).ToArray();
        }

        // ---- storage ----

        FileInfo LocalFile(string resourceId)
        {
            StorageFile file;
            if (!_files.TryGetValue(resourceId, out file)) throw NotFound("file " + resourceId);
            var info = new FileInfo(Path.Combine(_dataDir, file.Path.Replace('\\', '/')));
            if (!info.Exists) throw NotFound("data of file " + resourceId);
            return info;
        }

        /// <summary>CRC-32C of the bytes as an unsigned decimal string, as 021 WindowsFilesStorage.GetCrc32 computes it.</summary>
        static string Crc32C(FileInfo file)
        {
            uint crc = 0;
            var buffer = new byte[8192];
            using (var stream = file.OpenRead())
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    crc = Force.Crc32.Crc32CAlgorithm.Append(crc, buffer, 0, read);
            }
            return crc.ToString();
        }

        StorageFile FileInfoOf(Request r, string resourceId)
        {
            var data = LocalFile(resourceId);
            var file = Clone(_files[resourceId]);
            file.Size = data.Length.ToString();
            file.CRC32 = Crc32C(data);
            file.State = new StorageFile.FileState { Available = "available", AvailableBytes = file.Size };
            file.DownloadLink = r.BaseUrl + "/storage/api/files/" + resourceId + "/shared/data";
            file.TorrentDownloadLink = r.BaseUrl + "/storage/api/files/" + resourceId + "/shared/torrent";
            return file;
        }

        /// <summary>A single-file torrent (bencoded, Base64) of the file, with this stand-in's data link as its web seed.</summary>
        string Torrent(Request r, string resourceId)
        {
            var data = LocalFile(resourceId);
            const int pieceLength = 262144;
            var pieces = new MemoryStream();
            using (var sha1 = SHA1.Create())
            using (var stream = data.OpenRead())
            {
                var buffer = new byte[pieceLength];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    pieces.Write(sha1.ComputeHash(buffer, 0, read), 0, 20);
            }
            var torrent = new MemoryStream();
            Action<string> text = s => { var b = Encoding.UTF8.GetBytes(s); var h = Encoding.ASCII.GetBytes(b.Length + ":"); torrent.Write(h, 0, h.Length); torrent.Write(b, 0, b.Length); };
            Action<string> raw = s => { var b = Encoding.ASCII.GetBytes(s); torrent.Write(b, 0, b.Length); };
            var name = _files[resourceId].Name ?? resourceId;
            raw("d"); text("info");
            raw("d"); text("length"); raw("i" + data.Length + "e"); text("name"); text(name);
            text("piece length"); raw("i" + pieceLength + "e"); text("pieces");
            raw(pieces.Length + ":"); pieces.WriteTo(torrent); raw("e");
            text("url-list"); text(r.BaseUrl + "/storage/api/files/" + resourceId + "/shared/data"); raw("e");
            return Convert.ToBase64String(torrent.ToArray());
        }

        // ---- social ----

        static bool Member(Channel c, Account account, User user) =>
            c.Owner == account.Id || c.Owner == user.Id
            || (c.Users != null && (c.Users.Contains(user.Id) || c.Users.Contains(account.Id)))
            || (c.Admins != null && c.Admins.Contains(user.Id));

        static readonly Regex FilterPart = new Regex("(\\w+)\\((\"(?:[^\"\\\\]|\\\\.)*\"|[^,()]*),(\\w+)\\)");

        ChannelMessage[] Messages(Request r)
        {
            var account = AccountOf(r);
            var user = UserOf(r);
            var channels = new HashSet<string>(_channels.Where(c => Member(c, account, user)).Select(c => c.Id));
            IEnumerable<ChannelMessage> result = _messages.Where(m => channels.Contains(m.Channel));
            string filter;
            if (r.Query.TryGetValue("filter", out filter))
            {
                foreach (Match part in FilterPart.Matches(filter))
                {
                    string field = part.Groups[1].Value, value = part.Groups[2].Value, op = part.Groups[3].Value;
                    if (field == "channel" && op == "equals")
                    {
                        var id = JsonConvert.DeserializeObject<string>(value);
                        result = result.Where(m => m.Channel == id);
                    }
                    else if (field == "updatedAt" && op == "greater")
                    {
                        var date = JsonConvert.DeserializeObject<DateTime>(value);
                        date = date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : DateTime.SpecifyKind(date, DateTimeKind.Utc);
                        result = result.Where(m => m.UpdatedAt.HasValue && m.UpdatedAt.Value.ToUniversalTime() > date);
                    }
                    else throw new CloudError(400, "WRONG_FILTER", "unsupported filter " + part.Value);
                }
            }
            return result.OrderBy(m => m.UpdatedAt).ToArray();
        }

        static ChannelMessageErrorResponse Error(string id, int status, string message) =>
            new ChannelMessageErrorResponse { Id = id, Error = new JObject { ["code"] = status, ["message"] = message } };

        ChannelMessageBulkResponse Bulk(Request r)
        {
            var account = AccountOf(r);
            var user = UserOf(r);
            var body = JObject.Parse(r.Body);
            var create = new List<ChannelMessage>(); var createErrors = new List<ChannelMessageErrorResponse>();
            var update = new List<ChannelMessage>(); var updateErrors = new List<ChannelMessageErrorResponse>();
            var delete = new List<ChannelMessage>(); var deleteErrors = new List<ChannelMessageErrorResponse>();

            foreach (var item in (body["create"] as JArray ?? new JArray()).Select(t => t.ToObject<ChannelMessage>()))
            {
                var channel = _channels.FirstOrDefault(c => c.Id == item.Channel);
                if (channel == null || !Member(channel, account, user)) { createErrors.Add(Error(item.Id, 404, "channel not found")); continue; }
                if (item.Id != null && _messages.Any(m => m.Id == item.Id)) { createErrors.Add(Error(item.Id, 409, "message exists")); continue; }
                item.Id = item.Id ?? NewId();
                item.CreatedBy = user.Id;
                item.CreatedAt = item.UpdatedAt = Now();
                item.DeletedAt = null;
                _messages.Add(item);
                create.Add(item);
            }
            foreach (var item in (body["update"] as JArray ?? new JArray()).Select(t => t.ToObject<ChannelMessage>()))
            {
                var message = _messages.FirstOrDefault(m => m.Id == item.Id && m.DeletedAt == null);
                if (message == null) { updateErrors.Add(Error(item.Id, 404, "message not found")); continue; }
                if (message.CreatedBy != user.Id) { updateErrors.Add(Error(item.Id, 403, "not the author")); continue; }
                message.Uri = item.Uri;
                message.Body = item.Body;
                message.Options = item.Options;
                message.LocalCreatedAt = item.LocalCreatedAt;
                message.LocalUpdatedAt = item.LocalUpdatedAt;
                message.UpdatedAt = Now();
                update.Add(message);
            }
            foreach (var id in (body["delete"] as JArray ?? new JArray()).Select(t => (string)t))
            {
                var message = _messages.FirstOrDefault(m => m.Id == id && m.DeletedAt == null);
                if (message == null) { deleteErrors.Add(Error(id, 404, "message not found")); continue; }
                if (message.CreatedBy != user.Id) { deleteErrors.Add(Error(id, 403, "not the author")); continue; }
                message.DeletedAt = message.UpdatedAt = Now();
                delete.Add(message);
            }
            return new ChannelMessageBulkResponse
            {
                Create = new ChannelMessageBatchResponse { Success = create.ToArray(), Errors = createErrors.ToArray() },
                Update = new ChannelMessageBatchResponse { Success = update.ToArray(), Errors = updateErrors.ToArray() },
                Delete = new ChannelMessageBatchResponse { Success = delete.ToArray(), Errors = deleteErrors.ToArray() }
            };
        }
    }
}
