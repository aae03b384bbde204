// Stand-in for the app's content server (http://cms.example/user/v1/sc/): accept loop, routing and every endpoint.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace CmsServer
{
    /// <summary>
    /// Answers the app's CMS API under /user/v1/sc/, both as a plain server
    /// (http://127.0.0.1:PORT/user/v1/sc/...) and as an HTTP proxy for host cms.example
    /// (request line "GET http://cms.example/user/v1/sc/... HTTP/1.1"); other proxied hosts get 502.
    /// Content comes from dataDir (settings.json, packs/, static/); accounts and sessions live in stateDir.
    /// </summary>
    public class CmsServer : IDisposable
    {
        public const string PublicHost = "cms.example";
        public const string ApiPrefix = "/user/v1/sc/";
        public const string DefaultBaseUrl = "http://cms.example/user/v1/sc/";
        public const long DefaultTokenLifetimeSeconds = 7L * 24 * 3600;
        public const long DefaultSmsCodeLifetimeSeconds = 600;

        /// <summary>Error code the app treats as "session gone, log out".</summary>
        public const int CodeInvalidToken = 601;

        public const string MsgBadLogin = "*手机号／密码错误";
        public const string MsgInvalidToken = "*登录已失效，请重新登录";
        public const string MsgPhoneRegistered = "*该手机号已注册";
        public const string MsgPhoneUnknown = "*该手机号尚未注册";
        public const string MsgBadCode = "*验证码错误或已失效";
        public const string MsgPasswordMismatch = "*两次输入的密码不一致";

        static readonly JsonSerializerOptions s_out = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            WriteIndented = false,
        };
        static readonly JsonSerializerOptions s_outIndented = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            WriteIndented = true,
        };
        static readonly JsonDocumentOptions s_in = new JsonDocumentOptions
        {
            CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };
        static readonly DateTimeOffset s_zipTime = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);

        readonly int m_requestedPort;
        readonly StateStore m_store;
        TcpListener m_listener;
        Thread m_acceptThread;
        volatile bool m_running;

        /// <summary>Folder with settings.json, packs/ and static/.</summary>
        public string DataDir { get; private set; }
        /// <summary>Folder with users.json, tokens.json, codes.json, push.json and profile/.</summary>
        public string StateDir { get; private set; }
        /// <summary>The bound port (the real one when 0 was asked for), valid after Start().</summary>
        public int Port { get; private set; }
        /// <summary>http://127.0.0.1:PORT/ — usable as the proxy address or as a direct base.</summary>
        public string Address { get { return "http://127.0.0.1:" + Port.ToString(CultureInfo.InvariantCulture) + "/"; } }
        /// <summary>When true, every request is logged on stdout.</summary>
        public bool Verbose { get; set; }
        /// <summary>Overrides settings.json tokenLifetimeSeconds (and CMS_TOKEN_LIFETIME_SECONDS) when set.</summary>
        public long? TokenLifetimeSeconds { get; set; }

        /// <param name="port">TCP port on 127.0.0.1; 0 picks a free one (see Port).</param>
        /// <param name="dataDir">Content folder; null or empty = DefaultDataDir.</param>
        /// <param name="stateDir">State folder (created if missing); null or empty = a fresh temp folder.</param>
        public CmsServer(int port, string dataDir, string stateDir)
        {
            m_requestedPort = port;
            DataDir = Path.GetFullPath(string.IsNullOrEmpty(dataDir) ? DefaultDataDir : dataDir);
            if (!File.Exists(Path.Combine(DataDir, "settings.json")))
                throw new ArgumentException("no settings.json in data folder " + DataDir, "dataDir");
            StateDir = Path.GetFullPath(string.IsNullOrEmpty(stateDir)
                ? Path.Combine(Path.GetTempPath(), "cmsserver-state-" + StateStore.RandomHex(6))
                : stateDir);
            m_store = new StateStore(StateDir);
        }

        /// <summary>AppContext.BaseDirectory/data (the csproj copies data/ there), else the source folder's data/.</summary>
        public static string DefaultDataDir
        {
            get
            {
                string beside = Path.Combine(AppContext.BaseDirectory, "data");
                if (File.Exists(Path.Combine(beside, "settings.json"))) return beside;
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (dir != null)
                {
                    string candidate = Path.Combine(dir.FullName, "stubs", "CmsServer", "data");
                    if (File.Exists(Path.Combine(candidate, "settings.json"))) return candidate;
                    candidate = Path.Combine(dir.FullName, "data");
                    if (File.Exists(Path.Combine(candidate, "settings.json")) && File.Exists(Path.Combine(dir.FullName, "CmsServer.csproj")))
                        return candidate;
                    dir = dir.Parent;
                }
                return beside;
            }
        }

        public void Start()
        {
            if (m_running) return;
            m_listener = new TcpListener(IPAddress.Loopback, m_requestedPort);
            m_listener.Start(256);
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            m_running = true;
            m_acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "CmsServer-accept" };
            m_acceptThread.Start();
        }

        public void Stop()
        {
            if (!m_running) return;
            m_running = false;
            try { m_listener.Stop(); } catch (SocketException) { }
            if (m_acceptThread != null && m_acceptThread != Thread.CurrentThread) m_acceptThread.Join(5000);
            m_acceptThread = null;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>The newest SMS code sent to this phone (any action), or null.</summary>
        public string LastCode(string phone)
        {
            return m_store.LastCode((phone ?? "").Trim(), null);
        }

        /// <summary>The newest SMS code sent to this phone for "register" or "forgetpassword", or null.</summary>
        public string LastCode(string phone, string action)
        {
            return m_store.LastCode((phone ?? "").Trim(), action);
        }

        /// <summary>Raised after a code is "sent": (phone, action, code).</summary>
        public event Action<string, string, string> SmsSent;

        // ------------------------------------------------------------------ network

        void AcceptLoop()
        {
            while (m_running)
            {
                TcpClient client;
                try
                {
                    client = m_listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    if (!m_running) break;
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.NoDelay = true;
                    var stream = client.GetStream();
                    stream.ReadTimeout = 30000;
                    stream.WriteTimeout = 30000;
                    HttpRequestData req;
                    try
                    {
                        req = HttpWire.Read(stream);
                    }
                    catch (HttpParseException e)
                    {
                        HttpWire.Write(stream, Error(e.Status, e.Status, e.Message), false);
                        return;
                    }
                    if (req == null) return;
                    var res = Handle(req);
                    if (Verbose)
                        Console.WriteLine("{0} {1} -> {2} ({3} bytes)", req.Method, req.RawTarget, res.Status, res.Body.Length);
                    HttpWire.Write(stream, res, req.Method == "HEAD");
                    client.Client.Shutdown(SocketShutdown.Send);
                }
                catch (IOException) { }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }
        }

        // ------------------------------------------------------------------ routing

        sealed class ApiError : Exception
        {
            public readonly int Status;
            public readonly int Code;
            public ApiError(int status, int code, string msg) : base(msg) { Status = status; Code = code; }
        }

        static ApiError Bad(string msg) { return new ApiError(400, 400, msg); }

        /// <summary>Answers one parsed request (no I/O besides the data and state folders).</summary>
        public HttpResponseData Handle(HttpRequestData req)
        {
            try
            {
                if (req.AbsoluteForm && !string.Equals(req.Host, PublicHost, StringComparison.OrdinalIgnoreCase))
                    return Error(502, 502, "CmsServer only stands in for " + PublicHost + ", not " + req.Host);

                string path = req.Path ?? "/";
                if (!path.StartsWith(ApiPrefix, StringComparison.OrdinalIgnoreCase))
                    return Error(404, 404, "not found: " + path);
                string route = path.Substring(ApiPrefix.Length);

                string method = req.Method;
                string overrideMethod = req.Header("X-HTTP-Method-Override");
                if (method == "POST" && !string.IsNullOrWhiteSpace(overrideMethod))
                    method = overrideMethod.Trim().ToUpperInvariant();
                bool isGet = method == "GET" || method == "HEAD";

                var p = ParseUrlEncoded(req.Query);
                foreach (var kv in ParseBody(req)) p[kv.Key] = kv.Value;

                if (route.StartsWith("static/", StringComparison.OrdinalIgnoreCase))
                {
                    RequireMethod(isGet);
                    return HandleStatic(route.Substring("static/".Length));
                }
                if (route.StartsWith("getMetadata/", StringComparison.OrdinalIgnoreCase))
                {
                    RequireMethod(isGet);
                    return GetMetadata(UrlDecode(route.Substring("getMetadata/".Length)));
                }

                switch (route.TrimEnd('/').ToLowerInvariant())
                {
                    case "startup": RequireMethod(isGet); return Startup();
                    case "checkzipversion": RequireMethod(isGet); return CheckZipVersion();
                    case "requestverify": RequireMethod(method == "POST"); return RequestVerify(p);
                    case "register": RequireMethod(method == "POST"); return Register(p);
                    case "auth": RequireMethod(method == "POST"); return Auth(p);
                    case "user":
                        if (isGet) return GetUser(req);
                        RequireMethod(method == "PUT");
                        return PutUser(req, p);
                    case "forgotpassword": RequireMethod(method == "POST"); return ForgotPassword(p);
                    case "checkauth": RequireMethod(isGet); return CheckAuth(req);
                    case "getmetadataarr": RequireMethod(isGet); return GetMetadataArr(p);
                    case "setpush": RequireMethod(isGet || method == "POST"); return SetPush(req, p);
                }
                return Error(404, 404, "unknown endpoint: " + route);
            }
            catch (ApiError e)
            {
                return Error(e.Status, e.Code, e.Message);
            }
            catch (Exception e)
            {
                return Error(500, 500, "server error: " + e.Message);
            }
        }

        static void RequireMethod(bool ok)
        {
            if (!ok) throw new ApiError(405, 405, "method not allowed");
        }

        // ------------------------------------------------------------------ responses

        static HttpResponseData Json(int status, JsonObject body)
        {
            return new HttpResponseData
            {
                Status = status,
                ContentType = "application/json; charset=utf-8",
                Body = Encoding.UTF8.GetBytes(body.ToJsonString(s_out)),
            };
        }

        static HttpResponseData Ok(JsonObject extra = null)
        {
            var body = new JsonObject { ["code"] = 0, ["msg"] = "ok" };
            if (extra != null)
            {
                foreach (var kv in extra.ToList())
                {
                    extra.Remove(kv.Key);
                    body[kv.Key] = kv.Value;
                }
            }
            return Json(200, body);
        }

        static HttpResponseData Error(int status, int code, string msg)
        {
            return Json(status, new JsonObject { ["code"] = code, ["msg"] = msg });
        }

        static HttpResponseData File200(byte[] bytes, string contentType)
        {
            return new HttpResponseData { Status = 200, ContentType = contentType, Body = bytes };
        }

        // ------------------------------------------------------------------ settings and packs

        sealed class Pack
        {
            public string category, version, en_name, cn_name, sc_name, dataset;
            public bool multitarget;
            public int zipVersion;
        }

        JsonObject Settings()
        {
            var node = JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, "settings.json")), null, s_in);
            var obj = node as JsonObject;
            if (obj == null) throw new InvalidDataException("settings.json is not a JSON object");
            return obj;
        }

        static string Str(JsonNode parent, string key, string fallback = "")
        {
            var n = parent == null ? null : parent[key];
            if (n == null) return fallback;
            var v = n as JsonValue;
            if (v == null) return n.ToJsonString();
            if (v.GetValueKind() == JsonValueKind.String) return v.GetValue<string>();
            return v.ToJsonString();
        }

        static bool Bool(JsonNode parent, string key)
        {
            var n = parent == null ? null : parent[key];
            if (n == null) return false;
            var kind = n.GetValueKind();
            if (kind == JsonValueKind.True) return true;
            if (kind == JsonValueKind.False) return false;
            return ParseBool(Str(parent, key));
        }

        static int Int(JsonNode parent, string key)
        {
            int i;
            return int.TryParse(Str(parent, key, "0"), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
        }

        static long? Long(JsonNode parent, string key)
        {
            long l;
            string s = Str(parent, key, null);
            return s != null && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? l : (long?)null;
        }

        static string BaseUrl(JsonObject settings)
        {
            string b = Str(settings, "baseUrl", DefaultBaseUrl);
            if (string.IsNullOrEmpty(b)) b = DefaultBaseUrl;
            return b.EndsWith("/", StringComparison.Ordinal) ? b : b + "/";
        }

        static List<Pack> Packs(JsonObject settings)
        {
            var list = new List<Pack>();
            var arr = settings["packs"] as JsonArray;
            if (arr == null) return list;
            foreach (var n in arr)
            {
                if (n == null) continue;
                var p = new Pack
                {
                    category = Str(n, "category"),
                    version = Str(n, "version"),
                    multitarget = Bool(n, "multitarget"),
                    en_name = Str(n, "en_name"),
                    cn_name = Str(n, "cn_name"),
                    dataset = Str(n, "dataset"),
                    zipVersion = Int(n, "zipVersion"),
                };
                p.sc_name = Str(n, "sc_name", p.cn_name);
                if (p.category.Length > 0) list.Add(p);
            }
            return list;
        }

        string PackDir(Pack p)
        {
            return Path.Combine(DataDir, "packs", p.category);
        }

        /// <summary>The pack's config.json with version (from settings), id and dataset filled in.</summary>
        JsonObject PackConfig(Pack p)
        {
            string path = Path.Combine(PackDir(p), "config.json");
            if (!File.Exists(path)) throw new InvalidDataException("pack " + p.category + " has no config.json");
            var cfg = JsonNode.Parse(File.ReadAllText(path), null, s_in) as JsonObject;
            if (cfg == null) throw new InvalidDataException("pack " + p.category + " config.json is not an object");
            cfg["version"] = p.version;
            cfg["id"] = p.category;
            if (p.dataset.Length > 0) cfg["dataset"] = p.dataset;
            return cfg;
        }

        static string PackUrl(string baseUrl, Pack p)
        {
            return baseUrl + "static/packs/" + Uri.EscapeDataString(p.category) + ".zip";
        }

        long TokenLifetime(JsonObject settings)
        {
            if (TokenLifetimeSeconds.HasValue) return TokenLifetimeSeconds.Value;
            long env;
            string e = Environment.GetEnvironmentVariable("CMS_TOKEN_LIFETIME_SECONDS");
            if (!string.IsNullOrEmpty(e) && long.TryParse(e, NumberStyles.Integer, CultureInfo.InvariantCulture, out env)) return env;
            return Long(settings, "tokenLifetimeSeconds") ?? DefaultTokenLifetimeSeconds;
        }

        // ------------------------------------------------------------------ content endpoints

        HttpResponseData Startup()
        {
            var s = Settings();
            string baseUrl = BaseUrl(s);
            var version = new JsonObject();
            foreach (var platform in new[] { "ios", "aos" })
            {
                var src = s["version"] == null ? null : s["version"][platform];
                version[platform] = new JsonObject
                {
                    ["clientAppVersion"] = Str(src, "clientAppVersion"),
                    ["clientAppLink"] = Str(src, "clientAppLink"),
                    ["clientAppForceUpdate"] = Bool(src, "clientAppForceUpdate"),
                };
            }
            var bundles = new JsonArray();
            foreach (var p in Packs(s))
            {
                bundles.Add(new JsonObject
                {
                    ["version"] = p.version,
                    ["category"] = p.category,
                    ["multitarget"] = p.multitarget,
                    ["en_name"] = p.en_name,
                    ["cn_name"] = p.cn_name,
                    ["url"] = PackUrl(baseUrl, p),
                });
            }
            return Ok(new JsonObject
            {
                ["data"] = new JsonObject
                {
                    ["version"] = version,
                    ["contactus"] = Str(s, "contactus"),
                    ["arcodelink"] = Str(s, "arcodelink"),
                    ["termsnconditions"] = Str(s, "termsnconditions"),
                    ["taoBaoLink"] = Str(s, "taoBaoLink"),
                    ["bundles"] = bundles,
                },
            });
        }

        HttpResponseData CheckZipVersion()
        {
            var s = Settings();
            string baseUrl = BaseUrl(s);
            var arr = new JsonArray();
            foreach (var p in Packs(s))
            {
                arr.Add(new JsonObject
                {
                    ["_id"] = p.category,
                    ["name"] = new JsonObject { ["en"] = p.en_name, ["cn"] = p.cn_name, ["sc"] = p.sc_name },
                    ["zipVersion"] = p.zipVersion,
                    ["multitarget"] = p.multitarget,
                    ["zipLink"] = PackUrl(baseUrl, p),
                });
            }
            return Ok(new JsonObject { ["data"] = arr });
        }

        JsonNode FindMetadata(JsonObject settings, string id)
        {
            foreach (var p in Packs(settings))
            {
                if (!File.Exists(Path.Combine(PackDir(p), "config.json"))) continue;
                var metas = PackConfig(p)["metadatas"] as JsonArray;
                if (metas == null) continue;
                foreach (var m in metas)
                    if (m != null && Str(m, "id") == id) return m.DeepClone();
            }
            return null;
        }

        HttpResponseData GetMetadata(string id)
        {
            var m = FindMetadata(Settings(), id);
            if (m == null) return Error(404, 404, "*找不到该资料: " + id);
            return Ok(new JsonObject { ["data"] = m });
        }

        HttpResponseData GetMetadataArr(Dictionary<string, string> p)
        {
            string raw;
            if (!p.TryGetValue("id", out raw)) throw Bad("*缺少参数: id");
            var ids = ParseIdList(raw);
            var s = Settings();
            var arr = new JsonArray();
            foreach (var id in ids)
            {
                var m = FindMetadata(s, id);
                if (m != null) arr.Add(m);
            }
            return Ok(new JsonObject { ["datas"] = arr });
        }

        static List<string> ParseIdList(string raw)
        {
            raw = (raw ?? "").Trim();
            var result = new List<string>();
            try
            {
                var node = JsonNode.Parse(raw);
                if (node is JsonArray a)
                {
                    foreach (var n in a)
                        if (n != null) result.Add(n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString());
                    return result;
                }
                if (node is JsonValue v && v.GetValueKind() == JsonValueKind.String)
                {
                    result.Add(v.GetValue<string>());
                    return result;
                }
            }
            catch (JsonException) { }
            foreach (var part in raw.Trim('[', ']').Split(','))
            {
                string id = part.Trim().Trim('"', '\'').Trim();
                if (id.Length > 0) result.Add(id);
            }
            return result;
        }

        // ------------------------------------------------------------------ static files

        static readonly Dictionary<string, string> s_types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" },
            { ".wav", "audio/wav" }, { ".mp3", "audio/mpeg" }, { ".ogg", "audio/ogg" },
            { ".mp4", "video/mp4" }, { ".html", "text/html; charset=utf-8" }, { ".htm", "text/html; charset=utf-8" },
            { ".json", "application/json; charset=utf-8" }, { ".txt", "text/plain; charset=utf-8" },
            { ".xml", "application/xml" }, { ".zip", "application/zip" },
        };

        static string ContentTypeOf(string name)
        {
            string t;
            return s_types.TryGetValue(Path.GetExtension(name), out t) ? t : "application/octet-stream";
        }

        static bool SafeName(string name)
        {
            return !string.IsNullOrEmpty(name) && !name.StartsWith(".", StringComparison.Ordinal)
                && name.IndexOfAny(new[] { '/', '\\', '\0' }) < 0 && name != "..";
        }

        HttpResponseData HandleStatic(string rest)
        {
            var segs = rest.Split('/').Select(UrlDecode).ToArray();
            var s = Settings();

            if (segs.Length == 2 && segs[0] == "packs" && segs[1].EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                string category = segs[1].Substring(0, segs[1].Length - 4);
                var pack = Packs(s).FirstOrDefault(x => x.category == category);
                if (pack == null || !Directory.Exists(PackDir(pack))) return Error(404, 404, "no such pack: " + category);
                return File200(BuildZip(pack), "application/zip");
            }

            if (segs.Length == 3 && segs[0] == "media")
            {
                var pack = Packs(s).FirstOrDefault(x => x.category == segs[1]);
                string file = segs[2];
                if (pack == null || !SafeName(file) || file == "config.json") return Error(404, 404, "no such media: " + rest);
                string path = Path.Combine(PackDir(pack), file);
                if (!File.Exists(path)) return Error(404, 404, "no such media: " + rest);
                return File200(File.ReadAllBytes(path), ContentTypeOf(file));
            }

            if (segs.Length == 2 && segs[0] == "profile" && segs[1].EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
            {
                string id = segs[1].Substring(0, segs[1].Length - 4);
                var user = SafeName(id) ? m_store.FindUserById(id) : null;
                if (user == null) return Error(404, 404, "no such profile picture: " + segs[1]);
                string path = m_store.ProfilePicPath(user.id);
                byte[] bytes;
                lock (m_store.Lock)
                {
                    bytes = user.hasPicture && File.Exists(path)
                        ? File.ReadAllBytes(path)
                        : File.ReadAllBytes(Path.Combine(DataDir, "static", "profile_placeholder.jpg"));
                }
                return File200(bytes, SniffImageType(bytes));
            }

            if (segs.Length == 1 && SafeName(segs[0]))
            {
                string path = Path.Combine(DataDir, "static", segs[0]);
                if (File.Exists(path)) return File200(File.ReadAllBytes(path), ContentTypeOf(segs[0]));
            }
            return Error(404, 404, "not found: static/" + rest);
        }

        static string SniffImageType(byte[] b)
        {
            if (b.Length >= 8 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G') return "image/png";
            return "image/jpeg";
        }

        /// <summary>
        /// The pack zip: "config" (the filled-in config JSON, no extension) at the root, then every
        /// media file listed in config.data at the root under its listed name.
        /// </summary>
        byte[] BuildZip(Pack pack)
        {
            var cfg = PackConfig(pack);
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                var entry = zip.CreateEntry("config", CompressionLevel.Optimal);
                entry.LastWriteTime = s_zipTime;
                using (var w = entry.Open())
                {
                    var bytes = new UTF8Encoding(false).GetBytes(cfg.ToJsonString(s_outIndented));
                    w.Write(bytes, 0, bytes.Length);
                }
                var seen = new HashSet<string>(StringComparer.Ordinal) { "config" };
                var data = cfg["data"] as JsonArray ?? new JsonArray();
                foreach (var item in data)
                {
                    string name = Str(item, "name");
                    if (!SafeName(name) || !seen.Add(name)) continue;
                    string path = Path.Combine(PackDir(pack), name);
                    if (!File.Exists(path))
                        throw new InvalidDataException("pack " + pack.category + " lists missing file " + name);
                    var e = zip.CreateEntry(name, CompressionLevel.Optimal);
                    e.LastWriteTime = s_zipTime;
                    using (var w = e.Open())
                    {
                        var bytes = File.ReadAllBytes(path);
                        w.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            return ms.ToArray();
        }

        // ------------------------------------------------------------------ account endpoints

        static string Field(Dictionary<string, string> p, string key)
        {
            string v;
            return p.TryGetValue(key, out v) && v != null ? v.Trim() : null;
        }

        static string Required(Dictionary<string, string> p, string key)
        {
            string v = Field(p, key);
            if (string.IsNullOrEmpty(v)) throw Bad("*缺少参数: " + key);
            return v;
        }

        /// <summary>Passwords are taken verbatim (no trimming).</summary>
        static string RequiredRaw(Dictionary<string, string> p, string key)
        {
            string v;
            if (!p.TryGetValue(key, out v) || string.IsNullOrEmpty(v)) throw Bad("*缺少参数: " + key);
            return v;
        }

        static bool ParseBool(string s)
        {
            s = (s ?? "").Trim().ToLowerInvariant();
            return s == "true" || s == "1" || s == "yes" || s == "on";
        }

        /// <summary>none / male / female (also the numeric codes 0 / 1 / 2, any case); null if unknown.</summary>
        static string NormalizeGender(string g)
        {
            switch ((g ?? "").Trim().ToLowerInvariant())
            {
                case "": case "none": case "0": case "notknown": case "unknown": return "none";
                case "male": case "1": case "m": return "male";
                case "female": case "2": case "f": return "female";
                default: return null;
            }
        }

        static readonly string[] s_dobFormats =
        {
            "yyyy/MM/dd", "yyyy-MM-dd", "yyyy/M/d", "yyyy-M-d", "yyyy.MM.dd", "yyyyMMdd",
            "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ssZ", "yyyy-MM-ddTHH:mm:ss.fffZ", "yyyy/MM/dd HH:mm:ss",
        };

        /// <summary>"" stays ""; a parsable date becomes yyyy-MM-dd; anything else is a 400.</summary>
        static string NormalizeDob(string dob)
        {
            dob = (dob ?? "").Trim();
            if (dob.Length == 0) return "";
            DateTime d;
            if (DateTime.TryParseExact(dob, s_dobFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)
                || DateTime.TryParse(dob, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d))
                return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            throw Bad("*出生日期格式错误");
        }

        static byte[] DecodePicture(string b64)
        {
            string s = b64.Trim();
            int comma = s.IndexOf(',');
            if (s.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma > 0) s = s.Substring(comma + 1);
            s = s.Replace(' ', '+').Replace("\r", "").Replace("\n", "");
            try
            {
                var bytes = Convert.FromBase64String(s);
                if (bytes.Length == 0) throw Bad("*头像格式错误");
                return bytes;
            }
            catch (FormatException)
            {
                throw Bad("*头像格式错误");
            }
        }

        void SavePicture(UserRecord user, string b64)
        {
            var bytes = DecodePicture(b64);
            lock (m_store.Lock)
            {
                File.WriteAllBytes(m_store.ProfilePicPath(user.id), bytes);
                user.hasPicture = true;
            }
        }

        static JsonObject Profile(UserRecord u, string baseUrl)
        {
            return new JsonObject
            {
                ["_id"] = u.id,
                ["name"] = u.name,
                ["phone"] = u.phone,
                ["gender"] = u.gender,
                ["region"] = u.region,
                ["dateOfBirth"] = u.dateOfBirth,
                ["dobHidden"] = u.dobHidden,
                ["profilePic"] = baseUrl + "static/profile/" + u.id + ".jpg",
            };
        }

        static HttpResponseData UserData(UserRecord u, TokenRecord t, string baseUrl)
        {
            return Ok(new JsonObject
            {
                ["data"] = new JsonObject
                {
                    ["profile"] = Profile(u, baseUrl),
                    ["accessToken"] = t.token,
                    ["refreshToken"] = t.refreshToken,
                },
            });
        }

        /// <summary>The caller's live session, or a 401 / 601 error.</summary>
        TokenRecord Session(HttpRequestData req, out UserRecord user)
        {
            var t = m_store.FindToken((req.Header("token") ?? "").Trim());
            user = t == null ? null : m_store.FindUserById(t.userId);
            if (t == null || user == null) throw new ApiError(401, CodeInvalidToken, MsgInvalidToken);
            return t;
        }

        HttpResponseData RequestVerify(Dictionary<string, string> p)
        {
            string phone = Required(p, "phone");
            string action = (Field(p, "action") ?? "").ToLowerInvariant();
            if (action != "register" && action != "forgetpassword")
                throw Bad("*未知的验证类型: " + action);
            var existing = m_store.FindUserByPhone(phone);
            if (action == "register" && existing != null) throw new ApiError(409, 409, MsgPhoneRegistered);
            if (action == "forgetpassword" && existing == null) throw new ApiError(404, 404, MsgPhoneUnknown);
            var s = Settings();
            long life = Long(s, "smsCodeLifetimeSeconds") ?? DefaultSmsCodeLifetimeSeconds;
            var rec = m_store.NewCode(phone, action, Field(p, "deviceId"), life);
            m_store.RememberSent(rec);
            Console.WriteLine("SMS code for {0}: {1}", phone, rec.code);
            var handler = SmsSent;
            if (handler != null) handler(phone, action, rec.code);
            return Ok();
        }

        HttpResponseData Register(Dictionary<string, string> p)
        {
            string phone = Required(p, "phone");
            string name = Required(p, "name");
            string password = RequiredRaw(p, "password");
            string confirm;
            p.TryGetValue("passwordConfirm", out confirm);
            string code = Required(p, "verifyCode");
            string gender = NormalizeGender(Field(p, "gender"));
            if (gender == null) throw Bad("*性别无效");
            string dob = NormalizeDob(Field(p, "dob"));
            if (m_store.FindUserByPhone(phone) != null) throw new ApiError(409, 409, MsgPhoneRegistered);
            if (password != confirm) throw Bad(MsgPasswordMismatch);
            string pic = Field(p, "profilePic");
            if (!string.IsNullOrEmpty(pic)) DecodePicture(pic); // reject a bad picture before using up the code
            if (!m_store.ConsumeCode(phone, "register", code)) throw Bad(MsgBadCode);

            string region = Field(p, "region");
            string now = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            var user = new UserRecord
            {
                id = StateStore.RandomHex(12),
                phone = phone,
                name = name,
                gender = gender,
                region = string.IsNullOrEmpty(region) ? "undefined" : region,
                dateOfBirth = dob,
                dobHidden = ParseBool(Field(p, "dobHidden")),
                deviceId = Field(p, "deviceId"),
                createdAt = now,
                updatedAt = now,
            };
            StateStore.SetPassword(user, password);
            if (!string.IsNullOrEmpty(pic)) SavePicture(user, pic);
            if (!m_store.AddUser(user)) throw new ApiError(409, 409, MsgPhoneRegistered);
            var s = Settings();
            var token = m_store.IssueToken(user.id, TokenLifetime(s));
            return UserData(user, token, BaseUrl(s));
        }

        HttpResponseData Auth(Dictionary<string, string> p)
        {
            string phone = Field(p, "phone");
            string password;
            p.TryGetValue("password", out password);
            var user = string.IsNullOrEmpty(phone) ? null : m_store.FindUserByPhone(phone);
            if (user == null || string.IsNullOrEmpty(password) || !m_store.CheckPassword(user, password))
                throw new ApiError(400, 400, MsgBadLogin);
            var s = Settings();
            var token = m_store.IssueToken(user.id, TokenLifetime(s));
            return UserData(user, token, BaseUrl(s));
        }

        HttpResponseData GetUser(HttpRequestData req)
        {
            UserRecord user;
            Session(req, out user);
            return Ok(new JsonObject { ["data"] = Profile(user, BaseUrl(Settings())) });
        }

        HttpResponseData PutUser(HttpRequestData req, Dictionary<string, string> p)
        {
            UserRecord user;
            var token = Session(req, out user);

            string name = Field(p, "name");
            if (name != null && name.Length == 0) throw Bad("*昵称不能为空");
            string gender = null;
            if (p.ContainsKey("gender") && Field(p, "gender").Length > 0)
            {
                gender = NormalizeGender(Field(p, "gender"));
                if (gender == null) throw Bad("*性别无效");
            }
            string dob = null;
            if (p.ContainsKey("dob") && Field(p, "dob").Length > 0) dob = NormalizeDob(Field(p, "dob"));
            string pic = Field(p, "profilePic");
            byte[] picBytes = string.IsNullOrEmpty(pic) ? null : DecodePicture(pic);
            string newPassword;
            p.TryGetValue("newPassword", out newPassword);

            lock (m_store.Lock)
            {
                if (name != null) user.name = name;
                if (gender != null) user.gender = gender;
                if (dob != null) user.dateOfBirth = dob;
                if (p.ContainsKey("dobHidden")) user.dobHidden = ParseBool(Field(p, "dobHidden"));
                if (!string.IsNullOrEmpty(newPassword)) StateStore.SetPassword(user, newPassword);
                if (picBytes != null)
                {
                    File.WriteAllBytes(m_store.ProfilePicPath(user.id), picBytes);
                    user.hasPicture = true;
                }
                user.updatedAt = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                m_store.SaveUsers();
            }
            return UserData(user, token, BaseUrl(Settings()));
        }

        HttpResponseData ForgotPassword(Dictionary<string, string> p)
        {
            string phone = Required(p, "phone");
            string password = RequiredRaw(p, "password");
            string confirm;
            p.TryGetValue("passwordConfirm", out confirm);
            string code = Required(p, "verifyCode");
            var user = m_store.FindUserByPhone(phone);
            if (user == null) throw new ApiError(404, 404, MsgPhoneUnknown);
            if (password != confirm) throw Bad(MsgPasswordMismatch);
            if (!m_store.ConsumeCode(phone, "forgetpassword", code)) throw Bad(MsgBadCode);
            lock (m_store.Lock)
            {
                StateStore.SetPassword(user, password);
                user.updatedAt = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                m_store.SaveUsers();
            }
            m_store.RevokeTokens(user.id);
            return Ok();
        }

        HttpResponseData CheckAuth(HttpRequestData req)
        {
            UserRecord user;
            Session(req, out user);
            return Ok();
        }

        HttpResponseData SetPush(HttpRequestData req, Dictionary<string, string> p)
        {
            string deviceToken = Required(p, "deviceToken");
            string option = Field(p, "option") ?? "";
            var t = m_store.FindToken((req.Header("token") ?? "").Trim());
            var rec = m_store.SetPush(deviceToken, option, t == null ? null : t.userId);
            return Ok(new JsonObject
            {
                ["data"] = new JsonObject { ["deviceToken"] = rec.deviceToken, ["option"] = rec.option },
            });
        }

        // ------------------------------------------------------------------ parameters

        static string UrlDecode(string s)
        {
            return Uri.UnescapeDataString((s ?? "").Replace('+', ' '));
        }

        static Dictionary<string, string> ParseUrlEncoded(string s)
        {
            var d = new Dictionary<string, string>(StringComparer.Ordinal);
            if (string.IsNullOrEmpty(s)) return d;
            foreach (var pair in s.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string k = UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                string v = eq < 0 ? "" : UrlDecode(pair.Substring(eq + 1));
                d[k] = v;
            }
            return d;
        }

        /// <summary>The app sends its fields form-encoded (WWWForm).</summary>
        static Dictionary<string, string> ParseBody(HttpRequestData req)
        {
            if (req.Body == null || req.Body.Length == 0) return new Dictionary<string, string>(StringComparer.Ordinal);
            return ParseUrlEncoded(Encoding.UTF8.GetString(req.Body));
        }
    }
}
