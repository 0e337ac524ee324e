// Stand-in for the maker's backend: accounts, sessions, mailed codes and the plans on sale, in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Passwarden.Stubs.Server
{
    /// <summary>
    /// The kinds of code the server would mail. No mail is sent: each code is kept in
    /// AccountStore.Mailed, where a test reads it.
    /// </summary>
    public enum Mail { Confirmation, OneTimePassword, Recovery, TfaCode }

    public class Account
    {
        /// <summary>The user id the services API names accounts by (partners, family members).</summary>
        public int Id { get; set; }
        public string Login { get; set; }
        /// <summary>Null for an account made by fast registration, which signs in by mailed code.</summary>
        public string Password { get; set; }
        public bool Confirmed { get; set; }
        /// <summary>"free" until a test's own call to BackendServer.SetPlan sets another plan.</summary>
        public string Plan { get; set; } = "free";
        public DateTime PaidUntil { get; set; }
        /// <summary>Set by a test's call to BackendServer.SetSecondFactor: sign-in then asks for a mailed code.</summary>
        public bool SecondFactor { get; set; }
        /// <summary>The devices that logged in, in the order of their first login.</summary>
        public List<Device> Devices { get; } = new List<Device>();
        /// <summary>The plans of the trials asked for; asking changes no plan.</summary>
        public List<string> TrialRequests { get; } = new List<string>();
        public List<Notification> Notifications { get; } = new List<Notification>();
    }

    public class Device
    {
        public string Id { get; set; }
        public string Platform { get; set; }
        public string Service { get; set; }
    }

    public class Session
    {
        public Account Account { get; set; }
        public Device Device { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        /// <summary>The key pair X-PW-SIGN last named (ServicesApi.SignedBy); a refresh keeps it.</summary>
        public string KeyPair { get; set; }
        public DateTime Expires { get; set; }
    }

    public class AccountStore
    {
        private readonly object sync = new object();
        private readonly Random random = new Random();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Session> byAccessToken = new Dictionary<string, Session>();
        private readonly Dictionary<string, Session> byRefreshToken = new Dictionary<string, Session>();

        /// <summary>How long an access token is honoured; after that it gets HTTP 401.</summary>
        public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromHours(1);

        /// <summary>The last code mailed to each login, by kind.</summary>
        public ConcurrentDictionary<(string login, Mail kind), string> Mailed { get; } =
            new ConcurrentDictionary<(string, Mail), string>();

        /// <summary>Data/plans.json: the plans purchases_by_services lists, by product; nothing is sold.</summary>
        public JObject Plans { get; } = (JObject)DataStore.Load("plans.json")["products"];

        /// <summary>Called with (login, kind, code) for each code the server would mail.</summary>
        public Action<string, Mail, string> OnMail { get; set; }

        public Account Find(string login)
        {
            lock (sync)
            {
                return login != null && accounts.TryGetValue(login, out var account) ? account : null;
            }
        }

        /// <summary>Called with each account added, outside the store's lock.</summary>
        public Action<Account> OnAdded { get; set; }

        /// <summary>Returns null when the login is taken.</summary>
        public Account Add(Account account)
        {
            lock (sync)
            {
                if (accounts.ContainsKey(account.Login))
                {
                    return null;
                }
                account.Id = accounts.Count + 1;
                accounts[account.Login] = account;
            }
            OnAdded?.Invoke(account);
            return account;
        }

        public void MailCode(Account account, Mail kind)
        {
            string code;
            lock (sync)
            {
                code = random.Next(100000, 1000000).ToString();
            }
            Mailed[(account.Login, kind)] = code;
            OnMail?.Invoke(account.Login, kind, code);
        }

        /// <summary>True when the code is the one mailed last; a matching code is used up.</summary>
        public bool TakeCode(Account account, Mail kind, string code)
        {
            return code != null && ((ICollection<KeyValuePair<(string, Mail), string>>)Mailed)
                .Remove(new KeyValuePair<(string, Mail), string>((account.Login, kind), code));
        }

        /// <summary>
        /// A login request's deviceid, platform and service name the device; a device logs in once
        /// per service in the account's device list.
        /// </summary>
        public Session Open(Account account, JObject request)
        {
            var id = (string)request["deviceid"];
            var service = (string)request["service"];
            Device device;
            lock (sync)
            {
                device = account.Devices.Find(d => d.Id == id && d.Service == service);
                if (device == null)
                {
                    account.Devices.Add(device = new Device { Id = id, Platform = (string)request["platform"], Service = service });
                }
            }
            return Open(account, device);
        }

        private Session Open(Account account, Device device)
        {
            var session = new Session
            {
                Account = account,
                Device = device,
                AccessToken = Guid.NewGuid().ToString("N"),
                RefreshToken = Guid.NewGuid().ToString("N"),
                Expires = DateTime.UtcNow + AccessTokenLifetime
            };
            lock (sync)
            {
                byAccessToken[session.AccessToken] = session;
                byRefreshToken[session.RefreshToken] = session;
            }
            return session;
        }

        /// <summary>Null for an unknown, closed or expired access token.</summary>
        public Session ByAccessToken(string token)
        {
            lock (sync)
            {
                return token != null && byAccessToken.TryGetValue(token, out var session) && session.Expires > DateTime.UtcNow ? session : null;
            }
        }

        /// <summary>
        /// Gives the session of the refresh token a new access token and keeps the session (its
        /// event streams stay its own) and the refresh token; null when the token is unknown.
        /// </summary>
        public Session Refresh(string refreshToken)
        {
            lock (sync)
            {
                if (refreshToken == null || !byRefreshToken.TryGetValue(refreshToken, out var session))
                {
                    return null;
                }
                byAccessToken.Remove(session.AccessToken);
                session.AccessToken = Guid.NewGuid().ToString("N");
                session.Expires = DateTime.UtcNow + AccessTokenLifetime;
                byAccessToken[session.AccessToken] = session;
                return session;
            }
        }

        /// <summary>
        /// Takes the device at that place off the account's list and closes its sessions, so it
        /// signs in again as a new device; an index off the list changes nothing.
        /// </summary>
        public void RemoveDevice(Account account, int index)
        {
            lock (sync)
            {
                if (index < 0 || index >= account.Devices.Count)
                {
                    return;
                }
                var device = account.Devices[index];
                account.Devices.RemoveAt(index);
                foreach (var session in byAccessToken.Values.Where(s => s.Device == device).ToList())
                {
                    Close(session);
                }
            }
        }

        public void Close(Session session)
        {
            lock (sync)
            {
                byAccessToken.Remove(session.AccessToken);
                byRefreshToken.Remove(session.RefreshToken);
            }
        }
    }
}
