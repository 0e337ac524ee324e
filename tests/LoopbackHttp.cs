using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Passwarden.Tests
{
    /// <summary>
    /// A one-route HTTP listener on the loopback address for the library tests: each request's body is handed
    /// to the test's reply function, which gives the status code and JSON body to send back.
    /// </summary>
    public sealed class LoopbackHttp : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<string, (int status, string body)> reply;

        public string BaseUrl { get; }

        public LoopbackHttp(Func<string, (int status, string body)> reply)
        {
            this.reply = reply;
            BaseUrl = $"http://{IPAddress.Loopback}:{FreePort()}/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Loop);
        }

        /// <summary>A loopback port that was free a moment ago.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch { return; }
                string request;
                using (var reader = new StreamReader(ctx.Request.InputStream))
                {
                    request = reader.ReadToEnd();
                }
                var (status, body) = reply(request);
                var bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
