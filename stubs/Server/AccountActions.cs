// Stand-in for the maker's backend: the "action" requests of the account and sales API (part A).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Passwarden.Stubs.Server
{
    /// <summary>
    /// Answers a JSON body with an "action" field with {response, error, success, errors}, using
    /// the codes the client's tables know: 301 already confirmed, 302 wrong login or password,
    /// 307 wrong code or token, 310 login taken, 312 password refused, 502 unknown login,
    /// 503 invalid session, 504 login is not an email address, 603 second factor needed,
    /// 604 wrong second-factor code.
    /// </summary>
    public class AccountActions
    {
        private readonly AccountStore store;
        private readonly Dictionary<string, Func<JObject, JObject>> open;
        private readonly Dictionary<string, Func<JObject, Session, JObject>> withSession;

        public AccountActions(AccountStore store)
        {
            this.store = store;
            open = new Dictionary<string, Func<JObject, JObject>>
            {
                ["user_registration_status"] = UserStatus,
                ["register_v2"] = r => Register(r, true),
                ["fast_registration"] = r => Register(r, false),
                ["confirmaccount_new"] = ConfirmAccount,
                ["confirmaccount_mailsend_new"] = r => WithAccount(r, "login",
                    a => a.Confirmed ? Reply(301, "already confirmed") : MailCode(a, Mail.Confirmation)),
                ["confirmation_code_mail_send"] = r => WithAccount(r, "username", a => MailCode(a, Mail.TfaCode)),
                ["send_one_time_password"] = r => WithAccount(r, "login", a => MailCode(a, Mail.OneTimePassword)),
                ["recoveryaccountpasswordmailsend"] = r => WithAccount(r, "login", a => MailCode(a, Mail.Recovery)),
                ["login_v2"] = Login,
                ["fast_login"] = r => WithAccount(r, "login", a => FastLogin(a, r)),
                ["refresh_token_login"] = r =>
                    store.Refresh((string)r["refresh_token"]) is Session s ? LoginReply(s) : Reply(503, "unknown refresh token"),
            };
            withSession = new Dictionary<string, Func<JObject, Session, JObject>>
            {
                ["userinfo_v2"] = (r, s) => Ok(new JObject
                {
                    ["confirmed"] = s.Account.Confirmed, ["is_guest"] = false, ["need_confirmation"] = !s.Account.Confirmed
                }),
                ["logout"] = (r, s) => { store.Close(s); return Ok(); },
                ["purchases_by_services"] = (r, s) => Ok(new JObject
                {
                    ["purchases"] = store.Plans[(string)r["product"] ?? ""] ?? new JArray()
                }),
                ["getbanner"] = (r, s) => Ok(new JObject { ["id"] = 0, ["display"] = false }),
                ["clickbanner"] = (r, s) => Ok(),
            };
        }

        /// <summary>
        /// Null when the action is not served here. An action that needs a session gets the 503
        /// reply when no access token came, and HTTP 401 for an unknown, closed or expired one.
        /// </summary>
        public (int status, JObject reply)? Handle(JObject request, string accessToken)
        {
            var action = (string)request["action"] ?? "";
            if (open.TryGetValue(action, out var openAction))
            {
                return (200, openAction(request));
            }
            if (!withSession.TryGetValue(action, out var sessionAction))
            {
                return null;
            }
            if (accessToken == null)
            {
                return (200, Reply(503, "no session"));
            }
            var session = store.ByAccessToken(accessToken);
            return session == null ? (401, Reply(401, "unknown or expired access token")) : (200, sessionAction(request, session));
        }

        /// <summary>Status 1: no such account (register), 2: signs in by password, 3: by the one-time code this call mails.</summary>
        private JObject UserStatus(JObject request)
        {
            var login = (string)request["login"];
            if (string.IsNullOrEmpty(login))
            {
                return Reply(502, "no login");
            }
            var account = store.Find(login);
            if (account != null && account.Password == null)
            {
                store.MailCode(account, Mail.OneTimePassword);
            }
            return Ok(new JObject { ["status"] = account == null ? 1 : account.Password != null ? 2 : 3 });
        }

        /// <summary>A new account is unconfirmed; its confirmation code is mailed.</summary>
        private JObject Register(JObject request, bool withPassword)
        {
            var login = (string)request["login"];
            var password = withPassword ? (string)request["password"] : null;
            if (login == null || !login.Contains("@"))
            {
                return Reply(504, "login is not an email address");
            }
            if (withPassword && string.IsNullOrEmpty(password))
            {
                return Reply(312, "empty password");
            }
            var account = store.Add(new Account
            {
                Login = login, Password = password
            });
            return account == null ? Reply(310, "login taken") : MailCode(account, Mail.Confirmation);
        }

        private JObject ConfirmAccount(JObject request)
        {
            return WithAccount(request, "login", account =>
            {
                if (account.Confirmed)
                {
                    return Reply(301, "already confirmed");
                }
                if (!store.TakeCode(account, Mail.Confirmation, (string)request["token"]))
                {
                    return Reply(307, "wrong code");
                }
                account.Confirmed = true;
                return Ok();
            });
        }

        /// <summary>
        /// An unconfirmed account signs in too: its user info then asks for confirmation. With the
        /// second factor on, a sign-in without tfa_token gets the challenge (603, the mailed code,
        /// type 3) and mails the code; a wrong code gets 604 (tries are not counted).
        /// </summary>
        private JObject Login(JObject request)
        {
            var account = store.Find((string)request["login"]);
            if (account?.Password == null || account.Password != (string)request["password"])
            {
                return Reply(302, "wrong login or password");
            }
            if (account.SecondFactor && !store.TakeCode(account, Mail.TfaCode, (string)request["tfa_token"]))
            {
                if ((string)request["tfa_token"] != null)
                {
                    var refused = Reply(604, "wrong code");
                    refused["attempts"] = 0;
                    return refused;
                }
                store.MailCode(account, Mail.TfaCode);
                var challenge = Reply(603, "second factor needed");
                challenge["tfa_statuses"] = new JObject { ["3"] = new JObject { ["is_enabled"] = true, ["is_active"] = true } };
                return challenge;
            }
            return LoginReply(store.Open(account, request));
        }

        /// <summary>
        /// The one-time code, or the code mailed on registration, signs in (the app's sign-up
        /// ends on its one-time code page); a mailed code proves the address, so the account is
        /// confirmed.
        /// </summary>
        private JObject FastLogin(Account account, JObject request)
        {
            var code = (string)request["one_time_password"];
            if (!store.TakeCode(account, Mail.OneTimePassword, code) && !store.TakeCode(account, Mail.Confirmation, code))
            {
                return Reply(307, "wrong code");
            }
            account.Confirmed = true;
            return LoginReply(store.Open(account, request));
        }

        private JObject WithAccount(JObject request, string field, Func<Account, JObject> then)
        {
            return store.Find((string)request[field]) is Account account ? then(account) : Reply(502, "unknown login");
        }

        private JObject MailCode(Account account, Mail kind)
        {
            store.MailCode(account, kind);
            return Ok();
        }

        private static JObject LoginReply(Session session)
        {
            return Ok(new JObject
            {
                ["access_token"] = session.AccessToken,
                ["refresh_token"] = session.RefreshToken,
                ["session"] = session.AccessToken,
                ["username"] = session.Account.Login,
                ["confirmed"] = session.Account.Confirmed
            });
        }

        private static JObject Ok(JObject fields = null)
        {
            var reply = fields ?? new JObject();
            reply["response"] = 200;
            reply["success"] = true;
            reply["error"] = "";
            reply["errors"] = new JArray();
            return reply;
        }

        private static JObject Reply(int code, string error)
        {
            return new JObject
            {
                ["response"] = code,
                ["success"] = false,
                ["error"] = error,
                ["errors"] = new JArray(new JObject { ["code"] = code, ["title"] = error, ["long_desc"] = error })
            };
        }
    }
}
