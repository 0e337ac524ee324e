// Stand-in for the maker's backend: the HTTP listener and its routes, on the loopback address only.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Passwarden.Stubs.Server
{
    /// <summary>
    /// Serves, under Url (the value for the app's ServerUrl setting): PUT /auth/api/v1 and
    /// PUT /sales/api/v1 (the "action" requests), GET /icons/api/v1/icon and /icons (no icons are
    /// kept, so both answer with an empty object), GET /buy/... (a plan's buy URL: a page saying
    /// nothing is sold here), /manage-devices (the account's devices, each with a Remove), the
    /// services API under /api/v1 and /kc/api/v1
    /// (the route table at the top of the client's RpcServiceExtended.cs) and the event stream
    /// GET /sse?kc_uuid=. A services reply is {"data": ...}; a refused call gets its HTTP status
    /// and {"response": status, "error": text}, 401 when the X-KS-ACCESS-TOKEN is missing, unknown
    /// or expired (the update check needs none).
    /// </summary>
    public sealed class BackendServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly AccountActions actions;
        private readonly Routes routes = new Routes();

        public AccountStore Accounts { get; } = new AccountStore();
        public DataStore Data { get; } = new DataStore();
        public EventStream Events { get; } = new EventStream();

        /// <summary>http://&lt;loopback&gt;:&lt;port&gt;, without a trailing slash.</summary>
        public string Url { get; private set; }

        public BackendServer()
        {
            actions = new AccountActions(Accounts);
            new AccountApi(Data, Events, routes);
            new KeychainApi(Data, Events, routes);
            new ServicesApi(Data, Events, routes, Accounts);
            new FamilyApi(Data, Events, routes, Accounts);
        }

        public void Start(int port)
        {
            Url = $"http://{IPAddress.Loopback}:{port}";
            listener.Prefixes.Add(Url + "/");
            foreach (var plan in Accounts.Plans.PropertyValues().SelectMany(p => p.Children()))
            {
                plan["url"] = Url + (string)plan["url"];
            }
            listener.Start();
            Task.Run(Loop);
        }

        public void Stop()
        {
            Events.Stop();
            listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Puts the account (and the family it leads) on a plan paid until the given time, and
        /// tells its streams with subscription.updated; the holder of a family plan owns a family
        /// from the start. Only tests and the operator call this.
        /// </summary>
        public void SetPlan(string login, string plan, DateTime paidUntil)
        {
            lock (Data)
            {
                var account = Accounts.Find(login) ?? throw new ArgumentException("no account " + login);
                account.Plan = plan;
                account.PaidUntil = paidUntil.ToUniversalTime();
                if (plan == "family" && Data.TeamOf(account) == null)
                {
                    Data.Teams.Add(new Team { Master = account });
                }
                var team = Data.Teams.FirstOrDefault(t => t.Master == account);
                Events.Send(team == null ? new[] { account } : team.Members.Append(account), "subscription.updated", null);
            }
        }

        /// <summary>Turns the mailed second factor on for the account. Only tests and the operator call this.</summary>
        public void SetSecondFactor(string login)
        {
            var account = Accounts.Find(login) ?? throw new ArgumentException("no account " + login);
            account.SecondFactor = true;
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch { return; }
                _ = Task.Factory.StartNew(() => Serve(context),
                    context.Request.Url.AbsolutePath == "/sse" ? TaskCreationOptions.LongRunning : TaskCreationOptions.None);
            }
        }

        private void Serve(HttpListenerContext context)
        {
            int status;
            JToken reply;
            try
            {
                (status, reply) = Route(context);
                if (reply == null)
                {
                    return;
                }
            }
            catch (ApiError e)
            {
                (status, reply) = (e.Status, new JObject { ["response"] = e.Status, ["error"] = e.Message });
            }
            catch (Exception e)
            {
                (status, reply) = (500, new JObject { ["response"] = 500, ["error"] = e.Message });
            }
            var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>A null reply means the response was served already (the event stream).</summary>
        private (int status, JToken reply) Route(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var method = request.HttpMethod;
            var token = request.Headers["X-KS-ACCESS-TOKEN"] ?? request.Headers["X-KS-SESSION"];
            if (method == "PUT" && (path == "/auth/api/v1" || path == "/sales/api/v1")
                && actions.Handle(JObject.Parse(ReadBody(request)), token) is { } answer)
            {
                return answer;
            }
            if (method == "GET" && (path == "/icons/api/v1/icon" || path == "/icons/api/v1/icons"))
            {
                return (200, new JObject());
            }
            if (method == "GET" && path.StartsWith("/buy/"))
            {
                return Page(context, "Nothing is sold here: this is a stand-in server.");
            }
            if (path == "/manage-devices")
            {
                return Page(context, DevicesPage(SessionOf(request.QueryString["accessToken"]), ReadBody(request)));
            }
            if (method == "GET" && path == "/sse")
            {
                var session = SessionOf(token);
                var keychain = request.QueryString["kc_uuid"] ?? throw new ApiError(400, "kc_uuid is missing");
                lock (Data)
                {
                    if (!Data.KeyChains.Any(k => k.Owner == session.Account && k.Uuid == keychain))
                    {
                        throw new ApiError(404, "no keychain " + keychain);
                    }
                }
                Events.Serve(context, session);
                return (200, null);
            }
            var handler = routes.Find(method, path, out var args) ?? throw new ApiError(404, $"{method} {path} is not served");
            var call = new Call { Session = path == "/api/v1/app/update" ? null : SessionOf(token), Args = args, Query = request.QueryString, Headers = request.Headers };
            var body = ReadBody(request);
            call.Body = body.Trim().Length == 0 ? new JObject() : JToken.Parse(body);
            lock (Data)
            {
                var data = handler(call);
                return (200, new JObject { ["data"] = data == null ? JValue.CreateNull() : JToken.FromObject(data) });
            }
        }

        private static (int, JToken) Page(HttpListenerContext context, string body)
        {
            var page = Encoding.UTF8.GetBytes("<html><body>" + body + "</body></html>");
            context.Response.ContentType = "text/html";
            context.Response.OutputStream.Write(page, 0, page.Length);
            context.Response.Close();
            return (200, null);
        }

        /// <summary>
        /// The page the app's Manage devices opens (?accessToken=): the account's devices, each
        /// with a Remove button that posts its place in the list back to this page.
        /// </summary>
        private string DevicesPage(Session session, string form)
        {
            if (form.StartsWith("remove=") && int.TryParse(form.Substring(7), out var index))
            {
                Accounts.RemoveDevice(session.Account, index);
            }
            var rows = session.Account.Devices.ToList().Select((d, i) =>
                $"<p>{WebUtility.HtmlEncode(d.Platform + " " + d.Id)} <button name=\"remove\" value=\"{i}\">Remove</button></p>");
            return $"<h1>Devices of {WebUtility.HtmlEncode(session.Account.Login)}</h1><form method=\"post\">{string.Concat(rows)}</form>";
        }

        private Session SessionOf(string token)
        {
            return Accounts.ByAccessToken(token) ?? throw new ApiError(401, "unknown or expired access token");
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>A refused services call: its HTTP status and text.</summary>
    public class ApiError : Exception
    {
        public int Status { get; }

        public ApiError(int status, string message) : base(message)
        {
            Status = status;
        }
    }

    /// <summary>One services request: the caller's session, the JSON body, the path's * parts and the query.</summary>
    public class Call
    {
        public Session Session;
        public JToken Body;
        public string[] Args;
        public NameValueCollection Query, Headers;
        public Account Me
        {
            get { return Session.Account; }
        }
    }

    /// <summary>Services routes by verb and path; a * in a path stands for one segment, handed over in Call.Args.</summary>
    public class Routes
    {
        private readonly List<(string method, Regex path, Func<Call, object> handler)> routes = new List<(string, Regex, Func<Call, object>)>();

        public void Add(string method, string path, Func<Call, object> handler)
        {
            routes.Add((method, new Regex("^" + path.Replace("*", "([^/]+)") + "$"), handler));
        }

        public Func<Call, object> Find(string method, string path, out string[] args)
        {
            foreach (var (verb, pattern, handler) in routes)
            {
                if (verb == method && pattern.Match(path) is { Success: true } match)
                {
                    args = match.Groups.Cast<Group>().Skip(1).Select(g => Uri.UnescapeDataString(g.Value)).ToArray();
                    return handler;
                }
            }
            args = null;
            return null;
        }
    }

    /// <summary>What the services APIs share: the data, the events and the ways to refuse a call.</summary>
    public abstract class Api
    {
        protected const string S = "/api/v1/", K = "/kc/api/v1/";
        protected readonly DataStore data;
        protected readonly EventStream events;

        protected Api(DataStore data, EventStream events)
        {
            this.data = data;
            this.events = events;
        }

        protected static ApiError Fail(int status, string message)
        {
            return new ApiError(status, message);
        }

        /// <summary>Logins are emails, compared without case.</summary>
        protected static bool SameEmail(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        protected static string Need(JToken body, string field)
        {
            return body?[field]?.Type == JTokenType.String && (string)body[field] != "" ? (string)body[field] : throw Fail(400, field + " is missing");
        }

        protected static JArray List(JToken body)
        {
            return body as JArray ?? throw Fail(400, "a list is expected");
        }

        /// <summary>One reply item per item sent, in the order sent; an item refused is the item sent with "errors".</summary>
        protected static JArray Each(JToken body, Func<JToken, object> handle)
        {
            return new JArray(List(body).Select(item =>
            {
                try { return JToken.FromObject(handle(item)); }
                catch (ApiError e)
                {
                    var error = item is JObject sent ? (JObject)sent.DeepClone() : new JObject();
                    error["errors"] = new JArray(new JObject { ["code"] = e.Status, ["title"] = e.Message, ["long_desc"] = e.Message });
                    return error;
                }
            }));
        }
    }
}
