// Game server stand-in: a plain HTTP and websocket server on 127.0.0.1 that answers the game's requests
// (api/<action>, pays, track, ws, and an operator's gift) from the state its clients build while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
    public partial class Server : IDisposable
    {
        delegate JsonObject Handler(Request request);

        class Request
        {
            public Dictionary<string, string> Form;
            public Account Account;

            public string Get(string name)
            {
                string value;
                return Form.TryGetValue(name, out value) ? value : null;
            }

            public int Int(string name, int otherwise = 0)
            {
                int value;
                return int.TryParse(Get(name), out value) ? value : otherwise;
            }

            public long Long(string name)
            {
                long value;
                return long.TryParse(Get(name), out value) ? value : 0;
            }

            public bool Bool(string name)
            {
                var value = Get(name);
                return value == "1" || value == "true" || value == "True";
            }

            public JsonNode Json(string name)
            {
                var value = Get(name);
                return string.IsNullOrEmpty(value) ? null : JsonNode.Parse(value);
            }
        }

        class Failure : Exception
        {
            public readonly string Code;
            public readonly JsonObject Extra;

            public Failure(string code, JsonObject extra = null) : base(code)
            {
                Code = code;
                Extra = extra;
            }
        }

        readonly object _lock = new object();
        readonly Dictionary<string, Handler> _handlers = new Dictionary<string, Handler>();
        readonly HashSet<string> _open = new HashSet<string>();
        readonly JsonObject _config;
        HttpListener _listener;

        public Server()
        {
            using (var stream = typeof(Server).Assembly.GetManifestResourceStream("GameServer.Config.json"))
            using (var reader = new StreamReader(stream))
                _config = JsonNode.Parse(reader.ReadToEnd()).AsObject();
            AddAccountHandlers();
            AddClanHandlers();
            AddDuelHandlers();
        }

        public int Port { get; private set; }

        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        /// <summary>The server entry of the game's server settings that points the game at this server.</summary>
        public JsonObject ClientSettings()
        {
            return ClientSettings(Url);
        }

        /// <summary>The same entry for a server of this kind at the address given (another program's).</summary>
        public JsonObject ClientSettings(string url)
        {
            return new JsonObject
            {
                ["api"] = new JsonArray(url + "api/"),
                ["pays"] = new JsonArray(url + "pays"),
                ["paysProject"] = (string)_config["paysProject"],
                ["paysSecret"] = (string)_config["paysSecret"],
                ["track"] = new JsonArray(url + "track"),
                ["trackProject"] = (string)_config["trackProject"],
                ["trackSecret"] = (string)_config["trackSecret"],
            };
        }

        /// <summary>Listens on 127.0.0.1 at the port given, or at a free one for 0. The state stays from one start to the next.</summary>
        public void Start(int port = 0)
        {
            if (_listener != null)
                throw new InvalidOperationException("The server is running");
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            var listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            _listener = listener;
            Task.Run(() => Listen(listener));
        }

        public void Stop()
        {
            var listener = _listener;
            if (listener == null)
                return;
            _listener = null;
            listener.Close();
            lock (_lock)
                DropSockets();
        }

        public void Dispose()
        {
            Stop();
        }

        async Task Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var _ = Task.Run(() => Serve(context));
            }
        }

        async Task Serve(HttpListenerContext context)
        {
            var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Trim('/');
            if (path == "ws")
            {
                if (!context.Request.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                    return;
                }
                var ws = await context.AcceptWebSocketAsync(null);
                await Relay(ws.WebSocket);
                return;
            }
            JsonObject reply;
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = await reader.ReadToEndAsync();
            var form = ReadForm(body, context.Request.ContentType);
            lock (_lock)
            {
                if (path.StartsWith("api/"))
                    reply = Answer(path.Substring(4), form);
                else if (path == "pays")
                    reply = Signed(form, "pays") ? Pay(form) : new JsonObject { ["error_code"] = "sig", ["success"] = false };
                else if (path == "track")
                    reply = new JsonObject { ["success"] = Signed(form, "track") };
                else if (path == "gift")
                    reply = Gift(form);
                else
                    reply = null;
            }
            var response = context.Response;
            if (reply == null)
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            response.Close();
        }

        JsonObject Answer(string action, Dictionary<string, string> form)
        {
            Handler handler;
            if (!_handlers.TryGetValue(action, out handler))
                return null;
            var request = new Request { Form = form };
            var reply = new JsonObject();
            try
            {
                if (!_open.Contains(action))
                {
                    request.Account = FindBySession(request.Get("session"));
                    if (request.Account == null)
                        throw new Failure("not_authenticated");
                    request.Account.LastSeenUtc = DateTime.UtcNow;
                }
                var result = handler(request);
                reply["result"] = result ?? new JsonObject();
            }
            catch (Failure failure)
            {
                reply["error"] = new JsonObject { ["code"] = failure.Code, ["extra"] = failure.Extra };
            }
            if (request.Account != null)
                reply["status"] = Status(request.Account);
            return reply;
        }

        static Dictionary<string, string> ReadForm(string body, string contentType)
        {
            var form = new Dictionary<string, string>();
            const string marker = "boundary=";
            var at = contentType == null ? -1 : contentType.IndexOf(marker, StringComparison.Ordinal);
            if (at < 0)
            {
                foreach (var pair in body.Split('&'))
                {
                    var eq = pair.IndexOf('=');
                    if (eq > 0)
                        form[Unescape(pair.Substring(0, eq))] = Unescape(pair.Substring(eq + 1));
                }
                return form;
            }
            var boundary = "--" + contentType.Substring(at + marker.Length).Trim('"');
            foreach (var part in body.Split(new[] { boundary }, StringSplitOptions.None))
            {
                var split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                var name = part.IndexOf("name=\"", StringComparison.Ordinal);
                if (split < 0 || name < 0 || name > split)
                    continue;
                name += 6;
                var value = part.Substring(split + 4);
                form[part.Substring(name, part.IndexOf('"', name) - name)] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
            }
            return form;
        }

        /// <summary>Whether the form carries the signature WapSmsKeyRequest makes with the project's secret.</summary>
        bool Signed(Dictionary<string, string> form, string service)
        {
            string sig;
            if (!form.TryGetValue("sig", out sig))
                return false;
            var raw = new StringBuilder((string)_config[service + "Project"]);
            foreach (var pair in form.Where(p => p.Key != "sig").OrderBy(p => p.Key, StringComparer.Ordinal))
                raw.Append(pair.Key).Append('=').Append(pair.Value);
            raw.Append((string)_config[service + "Secret"]);
            using (var md5 = MD5.Create())
                return sig == string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(raw.ToString())).Select(b => b.ToString("x2")));
        }

        static string Unescape(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }

        JsonNode Config(string name)
        {
            return _config[name].DeepClone();
        }

        int ConfigInt(string name)
        {
            return (int)(_config[name] ?? _config["client"][name]);
        }

        static string Time(DateTime utc)
        {
            return utc.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }
    }
}
