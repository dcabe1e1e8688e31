// Stand-in for the Stratosphere web service: the REST API that the add-in calls and a pub/sub relay for its live
// updates, in memory, seeded from a JSON data file. Usage: StratosphereServer.exe [data.json] [port]
namespace StratosphereServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class Program
    {
        private readonly object gate = new object();

        private readonly List<Tuple<long, string, JToken>> messages = new List<Tuple<long, string, JToken>>();

        private readonly JObject data;

        private long timetoken = DateTime.UtcNow.Ticks;

        private Program(JObject data)
        {
            this.data = data;
        }

        public static void Main(string[] args)
        {
            var file = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            var port = args.Length > 1 ? int.Parse(args[1]) : 5080;
            Start(file, port);
            Console.WriteLine($"Stratosphere stand-in server on http://localhost:{port}/ (REST under /api, relay under /publish and /subscribe), data from {file}");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Serves the data file's accounts and projects on http://localhost:{port}/ until the process ends.</summary>
        public static void Start(string file, int port)
        {
            var server = new Program(JObject.Parse(File.ReadAllText(file)));
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    Task.Run(() => server.Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        private void Handle(HttpListenerContext context)
        {
            int status;
            JToken reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                var path = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                status = this.Route(context.Request.HttpMethod, path, body, context.Request.Headers["Authorization"], out reply);
            }
            catch (JsonException ex)
            {
                status = Error(400, "bad_request", ex.Message, out reply);
            }

            var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private int Route(string method, string[] path, string body, string authorization, out JToken reply)
        {
            if (method == "POST" && path.Length == 2 && path[0] == "publish")
            {
                reply = new JObject { ["t"] = this.Publish(path[1], JToken.Parse(body)) };
                return 200;
            }

            if (method == "GET" && path.Length == 3 && path[0] == "subscribe")
            {
                reply = this.Subscribe(path[1], long.Parse(path[2]));
                return 200;
            }

            if (path[0] != "api")
            {
                return Error(404, "not_found", "No such resource", out reply);
            }

            var account = this.Accounts().FirstOrDefault(a => authorization == "Bearer " + (string)a["token"]);
            if (account == null)
            {
                return Error(401, "unauthorized", "The API token is missing or wrong", out reply);
            }

            // api/projects/{id}/layers: the id is the third part
            var route = method + " " + string.Join("/", path.Skip(1).Select((part, i) => i == 1 && path[1] == "projects" ? "{id}" : part));
            var projects = this.Projects().Where(p => (string)p["accountId"] == (string)account["id"]).ToList();
            var project = path.Length > 2 && path[1] == "projects" ? projects.FirstOrDefault(p => (string)p["id"] == path[2]) : null;
            var posted = method == "POST" ? JObject.Parse(body) : new JObject();
            var title = (string)posted["title"];
            switch (route)
            {
                case "GET users/me":
                    reply = new JObject(account.Properties().Where(p => p.Name != "token"));
                    return 200;
                case "GET projects":
                    reply = new JArray(projects.Select(Summary));
                    return 200;
                case "POST projects":
                    if (string.IsNullOrWhiteSpace(title))
                    {
                        return Error(400, "bad_request", "A project needs a title", out reply);
                    }

                    project = new JObject { ["id"] = NewId("proj"), ["accountId"] = account["id"], ["title"] = title, ["type"] = (string)posted["type"] ?? "project", ["shared"] = false, ["layers"] = new JArray() };
                    lock (this.gate)
                    {
                        ((JArray)this.data["projects"]).Add(project);
                    }

                    reply = Summary(project);
                    return 201;
            }

            if (project == null)
            {
                return Error(404, "not_found", "No such project", out reply);
            }

            var layers = (JArray)project["layers"];
            switch (route)
            {
                case "GET projects/{id}":
                    reply = Summary(project);
                    return 200;
                case "GET projects/{id}/layers":
                    lock (this.gate)
                    {
                        reply = new JArray(layers.Select(l => Layer(project, l)));
                    }

                    return 200;
                case "POST projects/{id}/layers":
                    if (string.IsNullOrWhiteSpace(title))
                    {
                        return Error(400, "bad_request", "A layer needs a title", out reply);
                    }

                    var layer = new JObject { ["id"] = NewId("lay"), ["title"] = title, ["area"] = 0, ["length"] = 0, ["count"] = 0, ["styleFillColor"] = "#3366ff", ["styleStrokeColor"] = "#003399" };
                    lock (this.gate)
                    {
                        layers.Add(layer);
                    }

                    reply = Layer(project, layer);
                    this.Publish((string)account["id"], new JObject { ["action"] = "layer_added", ["values"] = reply });
                    return 201;
            }

            return Error(404, "not_found", "No such resource", out reply);
        }

        private IEnumerable<JObject> Accounts() => this.data["accounts"].Cast<JObject>();

        private IEnumerable<JObject> Projects()
        {
            lock (this.gate)
            {
                return this.data["projects"].Cast<JObject>().ToList();
            }
        }

        private static JObject Summary(JObject project) => new JObject(project.Properties().Where(p => p.Name != "layers" && p.Name != "accountId"));

        private static JObject Layer(JObject project, JToken layer) => new JObject(((JObject)layer).Properties()) { ["projectId"] = project["id"] };

        private static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12);

        private static int Error(int status, string code, string message, out JToken reply)
        {
            reply = new JObject { ["status"] = status, ["code"] = code, ["message"] = message, ["moreInfo"] = "" };
            return status;
        }

        private long Publish(string channel, JToken message)
        {
            lock (this.gate)
            {
                this.messages.Add(Tuple.Create(++this.timetoken, channel, message));
                Monitor.PulseAll(this.gate);
                return this.timetoken;
            }
        }

        /// <summary>Long poll: the channel's messages after the timetoken, waiting up to 10 s; 0 asks for the current timetoken.</summary>
        private JObject Subscribe(string channel, long after)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            lock (this.gate)
            {
                while (true)
                {
                    var found = after == 0 ? new List<Tuple<long, string, JToken>>() : this.messages.Where(m => m.Item1 > after && m.Item2 == channel).ToList();
                    var wait = deadline - DateTime.UtcNow;
                    if (after == 0 || found.Count > 0 || wait <= TimeSpan.Zero)
                    {
                        return new JObject { ["t"] = found.Count == 0 ? Math.Max(after, this.timetoken) : found.Last().Item1, ["m"] = new JArray(found.Select(m => m.Item3)) };
                    }

                    Monitor.Wait(this.gate, wait);
                }
            }
        }
    }
}
