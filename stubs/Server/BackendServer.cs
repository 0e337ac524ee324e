// Stand-in for the maker's backend: the HTTP listener and its routes, on the loopback address only.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Passwarden.Stubs.Server
{
    /// <summary>
    /// Serves, under Url (the value for the app's ServerUrl setting): PUT /auth/api/v1 and
    /// PUT /sales/api/v1 (the "action" requests), GET /icons/api/v1/icon and /icons (no icons are
    /// kept, so both answer with an empty object). Services (/api/v1), keychains (/kc/api/v1) and
    /// the event stream (/sse) are not served yet.
    /// </summary>
    public sealed class BackendServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly AccountActions actions;

        public AccountStore Accounts { get; } = new AccountStore();

        /// <summary>http://&lt;loopback&gt;:&lt;port&gt;, without a trailing slash.</summary>
        public string Url { get; private set; }

        public BackendServer()
        {
            actions = new AccountActions(Accounts);
        }

        public void Start(int port)
        {
            Url = $"http://{IPAddress.Loopback}:{port}";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Loop);
        }

        public void Stop() => listener.Close();

        public void Dispose() => Stop();

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch { return; }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            int status;
            JToken reply;
            try
            {
                (status, reply) = Route(context.Request);
            }
            catch (Exception e)
            {
                (status, reply) = (500, new JObject { ["error"] = e.Message });
            }
            var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private (int status, JToken reply) Route(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var method = request.HttpMethod;
            var token = request.Headers["X-KS-ACCESS-TOKEN"] ?? request.Headers["X-KS-SESSION"];
            if (method == "PUT" && (path == "/auth/api/v1" || path == "/sales/api/v1")
                && actions.Handle(JObject.Parse(ReadBody(request)), token) is { } answer)
                return answer;
            if (method == "GET" && (path == "/icons/api/v1/icon" || path == "/icons/api/v1/icons"))
                return (200, new JObject());
            return (404, new JObject { ["error"] = $"{method} {path} is not served" });
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
