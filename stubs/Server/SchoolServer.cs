// Stand-in for the school's API server and its live-link server, which can't be had here: JSON
// POSTed to /apiv2/index/?key=KEY is answered from data.json beside it (texts plain there, Base64 in
// the answers), and WebSocket connections at /socket are held open. It serves nothing more.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Server
{
    public class SchoolServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string key;
        readonly JsonNode data;
        readonly ConcurrentDictionary<WebSocket, HttpListenerContext> links = new ConcurrentDictionary<WebSocket, HttpListenerContext>();

        public string Api { get; }
        public string Socket { get; }

        public SchoolServer(int port, string key = "YOUR_PHP_KEY")
        {
            this.key = key;
            data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            Api = "http://127.0.0.1:" + port + "/apiv2/index/";
            Socket = "ws://127.0.0.1:" + port + "/socket";
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            using (var server = new SchoolServer(port, args.Length > 1 ? args[1] : "YOUR_PHP_KEY"))
            {
                Console.WriteLine("school server: " + server.Api + " and " + server.Socket);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>
        /// The live links open now.
        /// </summary>
        public int Links => links.Count;

        /// <summary>
        /// Drops every live link without a closing handshake, as a lost network would.
        /// </summary>
        public void DropLinks()
        {
            foreach (var link in links)
            {
                link.Key.Abort();
                link.Value.Response.Abort();
            }
        }

        public void Dispose()
        {
            DropLinks();
            listener.Close();
        }

        async Task Serve()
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
                _ = Task.Run(() => Handle(context));
            }
        }

        async Task Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            if (path == "/socket" && context.Request.IsWebSocketRequest)
            {
                await Hold((await context.AcceptWebSocketAsync(null)).WebSocket, context);
                return;
            }
            if (path != "/apiv2/index/" || context.Request.HttpMethod != "POST")
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = await reader.ReadToEndAsync();
            }
            JsonObject answer;
            try
            {
                answer = context.Request.QueryString["key"] == key
                    ? Answer(JsonNode.Parse(body).AsObject())
                    : Refuse("Invalid API key");
            }
            catch (Exception e)
            {
                answer = Refuse("Bad request: " + e.Message);
            }
            var bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        async Task Hold(WebSocket link, HttpListenerContext context)
        {
            links[link] = context;
            Console.WriteLine("live link opened (" + Links + " open)");
            var buffer = new byte[1024];
            try
            {
                while (link.State == WebSocketState.Open)
                {
                    await link.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (link.State == WebSocketState.CloseReceived)
                    {
                        await link.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    }
                }
            }
            catch (Exception)
            {
            }
            links.TryRemove(link, out _);
            Console.WriteLine("live link closed (" + Links + " open)");
        }

        JsonObject Answer(JsonObject request)
        {
            var action = (string)request["action"];
            Console.WriteLine("api: " + action);
            switch (action)
            {
                case "cnl_list":
                    return Success(new JsonObject
                    {
                        ["countries"] = new JsonArray(data["countries"].AsArray().Select(c => (JsonNode)(string)c["name"]).ToArray()),
                        ["languages"] = new JsonArray(data["languages"].AsArray().Select(l => (JsonNode)new JsonObject
                        {
                            ["name"] = Base64((string)l["name"]),
                            ["code"] = (string)l["code"]
                        }).ToArray())
                    });
                case "cnl":
                    var language = Language((string)request["lang"]);
                    if (language == null)
                    {
                        return Refuse("Unknown language");
                    }
                    var texts = new JsonObject();
                    foreach (var text in language["texts"].AsObject())
                    {
                        texts[text.Key] = Base64((string)text.Value);
                    }
                    return Success(texts);
                case "time_zone":
                    var country = Country((string)request["country"]);
                    if (country == null)
                    {
                        return Refuse("Unknown country");
                    }
                    return Success(new JsonObject
                    {
                        ["servertime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        ["timezone"] = (string)country["timezone"]
                    });
                case "android_version":
                    if (Version.TryParse((string)request["version"], out var version)
                        && version >= Version.Parse((string)data["lowestVersion"]))
                    {
                        return Success(new JsonObject());
                    }
                    return Refuse(Base64((string)data["oldVersionMessage"]));
                case "login":
                case "ebook":
                case "homework":
                case "training":
                    return SignIn(action, request);
                default:
                    return Refuse("Unknown action");
            }
        }

        JsonObject SignIn(string action, JsonObject request)
        {
            var user = data["users"].AsArray().FirstOrDefault(u => (string)u["username"] == (string)request["username"]);
            if (user == null)
            {
                return Refuse("Unknown user");
            }
            if ((string)user["password"] != (string)request["password"])
            {
                return Refuse("Wrong password");
            }
            if (Language((string)request["language"]) == null)
            {
                return Refuse("Unknown language");
            }
            if (Country((string)request["country"]) == null)
            {
                return Refuse("Unknown country");
            }
            var answer = new JsonObject
            {
                ["studentid"] = (string)user["studentid"],
                ["token"] = Guid.NewGuid().ToString("N"),
                ["language"] = (string)request["language"],
                ["loginType"] = (string)user["loginType"],
                ["webChannel"] = (string)user["webChannel"],
                ["franchise"] = (string)user["franchise"],
                ["socket"] = Socket
            };
            if (action == "login")
            {
                answer["franchid"] = (string)user["franchise"];
                answer["country"] = (string)request["country"];
                answer["classId"] = (string)user["classId"];
                answer["masterId"] = (string)user["masterId"];
                answer["istrial"] = (string)user["istrial"];
                answer["realtype"] = (string)user["realtype"];
            }
            else
            {
                answer["channel"] = (string)user["channel"];
                answer["classid"] = (string)user["classId"];
            }
            return Success(answer);
        }

        JsonNode Language(string code)
        {
            return data["languages"].AsArray().FirstOrDefault(l => (string)l["code"] == code);
        }

        JsonNode Country(string name)
        {
            return data["countries"].AsArray().FirstOrDefault(c => (string)c["name"] == name);
        }

        static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        static JsonObject Success(JsonObject answer)
        {
            return new JsonObject { ["status"] = "success", ["message"] = "", ["data"] = answer };
        }

        static JsonObject Refuse(string message)
        {
            return new JsonObject { ["status"] = "error", ["message"] = message };
        }
    }
}
