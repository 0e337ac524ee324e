// Stand-in for the maker's backend: families (teams): an admin on the family plan invites accounts by email.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Passwarden.Stubs.Server
{
    /// <summary>
    /// Only an account on the paid family plan invites; the family forms when it gets that plan.
    /// An account is in one family at most; its members hold the admin's plan. The family plan's
    /// count (Data/plans.json) bounds the admin, the members and the pending invites. Code 1035 in
    /// an invite reply: that email cannot be invited (not an email, the admin, in a family,
    /// invited, the family full). The invitee keeps one teams.slave.new_invite notification of
    /// each pending invite, from the invite or, when it registers later, from its registration.
    /// </summary>
    public class FamilyApi : Api
    {
        private readonly AccountStore accounts;

        public FamilyApi(DataStore data, EventStream events, Routes routes, AccountStore accounts) : base(data, events)
        {
            this.accounts = accounts;
            accounts.OnAdded = account =>
            {
                lock (data)
                {
                    foreach (var team in data.Teams)
                    {
                        foreach (var invite in team.Invites.Where(i => SameEmail(i.Email, account.Login)))
                        {
                            Notify(team, invite);
                        }
                    }
                }
            };
            routes.Add("GET", S + "teams/summary", c =>
            {
                var team = Mine(c);
                var admin = team.Master == c.Me;
                return new
                {
                    members = Members(team),
                    invites = admin ? Invites(team) : new object[0],
                    recommended_users = admin ? Recommended(team) : new object[0]
                };
            });
            routes.Add("GET", S + "teams/status", c => new { admin_username = Mine(c).Master.Login });
            routes.Add("GET", S + "teams/invites", c => Invites(Admin(c)));
            routes.Add("POST", S + "teams/invites", Invite);
            routes.Add("GET", S + "teams/recommended", c => new { recommended_users = Recommended(Admin(c)) });
            routes.Add("POST", S + "teams/invites/*/resend", c =>
            {
                var team = Admin(c);
                Notify(team, InviteOf(team, c.Args[0]));
                return true;
            });
            routes.Add("DELETE", S + "teams/invites/*", c =>
            {
                var team = Admin(c);
                var invite = InviteOf(team, c.Args[0]);
                team.Invites.Remove(invite);
                Forget(invite);
                Send(invite.Email, "teams.slave.invite_declined", new { invite_uuid = invite.Uuid });
                return true;
            });
            routes.Add("POST", S + "teams/invites/*/accept", c => Answer(c, true));
            routes.Add("POST", S + "teams/invites/*/decline", c => Answer(c, false));
            routes.Add("GET", S + "teams/members", c => Members(Admin(c)));
            routes.Add("DELETE", S + "teams/members/*", c =>
            {
                var team = Admin(c);
                var member = team.Members.FirstOrDefault(m => m.Id.ToString() == c.Args[0]) ?? throw Fail(404, "no member " + c.Args[0]);
                team.Members.Remove(member);
                events.Send(member, "teams.slave.removed", new { master_username = c.Me.Login });
                events.Send(member, "subscription.updated", null);
                return true;
            });
            routes.Add("POST", S + "teams/leave", c =>
            {
                var team = Mine(c);
                if (team.Master == c.Me)
                {
                    throw Fail(409, "the admin cannot leave the family");
                }
                team.Members.Remove(c.Me);
                events.Send(team.Master, "teams.master.slave_leaved", new { slave_username = c.Me.Login });
                events.Send(c.Me, "subscription.updated", null, c.Session);
                return true;
            });
        }

        private Team Mine(Call c)
        {
            return data.TeamOf(c.Me) ?? throw Fail(404, "not in a family");
        }

        private Team Admin(Call c)
        {
            return Mine(c) is var team && team.Master == c.Me ? team : throw Fail(403, "only the family's admin may do this");
        }

        private static object Members(Team team)
        {
            return team.Members.Prepend(team.Master).Select(m => new { user_id = m.Id, username = m.Login });
        }

        private static object Invites(Team team)
        {
            return team.Invites.Select(i => new { invite_uuid = i.Uuid, slave_username = i.Email });
        }

        /// <summary>The partners of the admin's vaults who are neither in the family nor invited.</summary>
        private object Recommended(Team team)
        {
            return data.LiveVaults.Where(v => v.Members.Contains(team.Master))
                .SelectMany(v => v.Members).Distinct()
                .Where(a => a != team.Master && !team.Members.Contains(a) && !team.Invites.Any(i => SameEmail(a.Login, i.Email)))
                .Select(a => new { username = a.Login });
        }

        private object Invite(Call c)
        {
            var holder = data.PlanHolder(c.Me);
            if (holder != c.Me || holder.Plan != "family" || !data.IsPaid(c.Me))
            {
                throw Fail(403, "inviting to a family needs the paid family plan");
            }
            var team = data.TeamOf(c.Me);
            var replies = new JObject();
            foreach (var email in ((c.Body["emails"] as JArray) ?? throw Fail(400, "emails is missing")).Select(e => (string)e))
            {
                var account = accounts.Find(email);
                if (email == null || !email.Contains("@") || SameEmail(c.Me.Login, email) || account != null && data.TeamOf(account) != null
                    || team.Invites.Any(i => SameEmail(i.Email, email)) || Full(team, team.Invites.Count))
                {
                    replies[email ?? ""] = new JObject { ["code"] = 1035 };
                    continue;
                }
                var invite = (Guid.NewGuid().ToString("N"), email);
                team.Invites.Add(invite);
                Notify(team, invite);
                replies[email] = new JObject();
            }
            return new { invites_success = replies };
        }

        /// <summary>The invited account accepts (joins; not while in a family) or declines.</summary>
        private object Answer(Call c, bool accept)
        {
            var team = data.Teams.FirstOrDefault(t => t.Invites.Any(i => i.Uuid == c.Args[0] && SameEmail(c.Me.Login, i.Email)))
                ?? throw Fail(404, "no family invite " + c.Args[0]);
            if (accept && data.TeamOf(c.Me) != null)
            {
                throw Fail(409, "already in a family");
            }
            if (accept && Full(team, 0))
            {
                throw Fail(409, "the family is full");
            }
            var invite = InviteOf(team, c.Args[0]);
            team.Invites.Remove(invite);
            Forget(invite);
            if (accept)
            {
                team.Members.Add(c.Me);
                events.Send(team.Master, "teams.master.invite_accepted", new { slave_username = c.Me.Login });
                events.Send(c.Me, "teams.slave.invited", new { master_username = team.Master.Login }, c.Session);
                events.Send(c.Me, "subscription.updated", null, c.Session);
            }
            else
            {
                events.Send(team.Master, "teams.master.invite_declined", new { slave_username = c.Me.Login });
                events.Send(c.Me, "teams.slave.invite_declined", new { invite_uuid = c.Args[0] }, c.Session);
            }
            return true;
        }

        private static (string Uuid, string Email) InviteOf(Team team, string uuid)
        {
            return team.Invites.FirstOrDefault(i => i.Uuid == uuid) is var invite && invite.Uuid != null ? invite : throw Fail(404, "no family invite " + uuid);
        }

        /// <summary>True when the admin, the members and that many invites fill the family plan's count.</summary>
        private bool Full(Team team, int invites)
        {
            return 1 + team.Members.Count + invites >= accounts.Plans["passwarden_teams"].Max(p => (int)p["count"]);
        }

        /// <summary>A resend replaces the invite's notification.</summary>
        private void Notify(Team team, (string Uuid, string Email) invite)
        {
            Forget(invite);
            Send(invite.Email, "teams.slave.new_invite", new { master_username = team.Master.Login, invite_uuid = invite.Uuid });
        }

        /// <summary>Drops the invitee's notification of the invite, once it is answered, deleted or sent again.</summary>
        private void Forget((string Uuid, string Email) invite)
        {
            accounts.Find(invite.Email)?.Notifications.RemoveAll(n => n.Type == "teams.slave.new_invite" && (string)n.Data["invite_uuid"] == invite.Uuid);
        }

        private void Send(string email, string type, object data)
        {
            if (accounts.Find(email) is Account account)
            {
                events.Send(account, type, data);
            }
        }
    }
}
