// Stand-in for the maker's backend: the event stream (GET <root>/sse) and the stored notifications.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Passwarden.Stubs.Server
{
    /// <summary>
    /// Each open stream belongs to a session. An event goes to every open stream of its accounts
    /// but the stream of the session whose action caused it, as one line
    /// "data: {"type": "&lt;event type&gt;", "data": {&lt;event fields&gt;}}" and a blank line. The events
    /// the app shows to its user are also kept as notifications of the accounts the action came
    /// from outside of, for the notifications routes.
    /// </summary>
    public class EventStream
    {
        private static readonly HashSet<string> Kept = new HashSet<string>
        {
            "has.new.invite", "invite.confirmation", "invite.confirmed", "invite.declined", "invite.updated",
            "vault.deleted.soft", "vault.deleted.hard", "vault.leave", "subscription.expired", "teams.slave.new_invite",
            "teams.slave.removed", "teams.master.invite_accepted", "teams.master.invite_declined", "teams.master.slave_leaved"
        };

        private static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(15);

        private readonly List<(Session session, BlockingCollection<string> queue)> streams = new List<(Session, BlockingCollection<string>)>();
        private int notificationIds;

        /// <summary>
        /// Sends one event to the accounts' streams, leaving out the acting session's. Callers hold
        /// the lock on the DataStore, which guards the notifications too.
        /// </summary>
        public void Send(IEnumerable<Account> to, string type, object data, Session actor = null)
        {
            var fields = data == null ? new JObject() : JObject.FromObject(data);
            var line = "data: " + new JObject { ["type"] = type, ["data"] = fields }.ToString(Formatting.None) + "\n\n";
            foreach (var account in to.Distinct().ToList())
            {
                if (Kept.Contains(type) && account != actor?.Account)
                {
                    account.Notifications.Add(new Notification { Id = ++notificationIds, Type = type, Data = fields });
                }
                lock (streams)
                {
                    foreach (var (session, queue) in streams.Where(s => s.session.Account == account && s.session != actor))
                    {
                        queue.TryAdd(line);
                    }
                }
            }
        }

        public void Send(Account to, string type, object data, Session actor = null)
        {
            Send(new[] { to }, type, data, actor);
        }

        /// <summary>
        /// Keeps the response open, chunked, until the client goes (a write fails; a comment line
        /// is written when no event came for a while) or the server stops.
        /// </summary>
        public void Serve(HttpListenerContext context, Session session)
        {
            var entry = (session, new BlockingCollection<string>());
            lock (streams)
            {
                streams.Add(entry);
            }
            var response = context.Response;
            try
            {
                response.ContentType = "text/event-stream";
                response.SendChunked = true;
                response.Headers["Cache-Control"] = "no-cache";
                var text = ": open\n\n";
                do
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                    response.OutputStream.Flush();
                    if (!entry.Item2.TryTake(out text, KeepAlive))
                    {
                        text = entry.Item2.IsCompleted ? null : ": keep-alive\n\n";
                    }
                }
                while (text != null);
            }
            catch (Exception)
            {
                // The client went away.
            }
            finally
            {
                lock (streams)
                {
                    streams.Remove(entry);
                }
                try { response.Close(); } catch (Exception) { }
            }
        }

        /// <summary>Ends every open stream.</summary>
        public void Stop()
        {
            lock (streams)
            {
                foreach (var (_, queue) in streams)
                {
                    queue.CompleteAdding();
                }
            }
        }
    }
}
