// Stand-in for the maker's backend: account status, devices, crypto params, record templates, update
// check, breaches, trial requests and stored notifications (services API).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Passwarden.Stubs.Server
{
    public class AccountApi : Api
    {
        public AccountApi(DataStore data, EventStream events, Routes routes) : base(data, events)
        {
            routes.Add("GET", S + "account/status", Status);
            routes.Add("GET", S + "devices", c => c.Me.Devices
                .Where(d => c.Query["service"] == null || d.Service == c.Query["service"]).Select(d => new { platform = d.Platform }));
            routes.Add("GET", S + "crypto-params", c => data.CryptoParams);
            routes.Add("GET", S + "ui-types", c => c.Query["version"] == (string)data.UiTypes["version"] ? null : data.UiTypes);
            routes.Add("GET", S + "app/update", Update);
            routes.Add("GET", S + "breaches", c => data.IsPaid(c.Me)
                ? data.Breaches.GetValue(c.Query["email"] ?? "", StringComparison.OrdinalIgnoreCase) ?? new JArray() : throw Fail(403, "breach checks need a paid plan"));
            routes.Add("POST", S + "trial", c =>
            {
                c.Me.TrialRequests.Add((string)c.Body["plan"] ?? "personal");
                return new { };
            });
            routes.Add("GET", S + "notifications", c => c.Me.Notifications.Select(n => new
            {
                id = n.Id, type = n.Type, rpc_type = n.Type, data = n.Data, is_processed = n.Processed
            }));
            routes.Add("PATCH", S + "notifications", c => Each(c.Body["ids"], id =>
            {
                Notification(c, (int)id).Processed = (bool?)c.Body["is_processed"] ?? true;
                return new { };
            }));
            routes.Add("DELETE", S + "notifications/*", c =>
            {
                c.Me.Notifications.RemoveAll(n => n.Id.ToString() == c.Args[0]);
                return new { };
            });
        }

        /// <summary>
        /// The plan is the account's own or, for a family member, its admin's. A paid plan past
        /// its end falls back to free and leaves a subscription.expired notification.
        /// </summary>
        private object Status(Call c)
        {
            var me = c.Me;
            var holder = data.PlanHolder(me);
            if (holder.Plan != "free" && holder.PaidUntil <= DateTime.UtcNow)
            {
                holder.Plan = "free";
                events.Send(holder, "subscription.expired", new { paid = false });
            }
            var paid = data.IsPaid(me);
            var keys = c.Query["show_keys"] == "1";
            var team = data.TeamOf(me);
            var vaults = data.Vaults.Values.Where(v => v.Members.Contains(me)).ToList();
            return new
            {
                user_id = me.Id,
                username = me.Login,
                expiration = paid ? new DateTimeOffset(holder.PaidUntil).ToUnixTimeSeconds() : 0,
                is_in_paranoid = data.KeyPairs.Any(k => k.Owner == me && (int?)k.Json["type_id"] == 2),
                can_create_vaults = data.CanCreateVault(me),
                is_paid_user = paid,
                team_member_type = team == null ? 0 : team.Master == me ? 1 : 2,
                schema_current_version = (string)data.UiTypes["version"],
                last_records_revision_id = vaults.SelectMany(v => v.Records).Select(r => r.Revision).DefaultIfEmpty().Max(),
                last_vaults_revision_id = vaults.Select(v => v.Revision).DefaultIfEmpty().Max(),
                free_record_restriction = 0,
                key_pair = keys ? data.CurrentKeyPair(me)?.Json : null,
                all_key_pairs = keys ? data.KeyPairs.Where(k => k.Owner == me).Select(k => k.Json) : null,
                max_import_count = paid ? data.PaidImportLimit : data.FreeImportLimit,
                plan = holder.Plan,
                trial = false,
                trial_expiration = 0,
                has_teams_invites = data.Teams.Any(t => t.Invites.Any(i => SameEmail(i.Email, me.Login))),
                show_trial_purchases = !paid && me.TrialRequests.Count == 0,
                login_device_number = me.Devices.IndexOf(c.Session.Device) + 1,
                free_devices_limit = data.FreeDevicesLimit,
                total_devices_amount = me.Devices.Count
            };
        }

        /// <summary>An update is there when the server holds a release newer than the version asked about.</summary>
        private object Update(Call c)
        {
            if (!Version.TryParse(c.Query["version"] ?? "", out var asked))
            {
                throw Fail(400, "version is missing or not a version");
            }
            var release = data.Release;
            var newer = release != null && Version.Parse(release.Version) > asked;
            return new
            {
                update_available = newer,
                update_url = newer ? release.Url : null,
                update_version = release?.Version,
                whats_new = newer ? release.WhatsNew : null,
                file_hash = newer ? release.FileHash : null
            };
        }

        private static Notification Notification(Call c, int id)
        {
            return c.Me.Notifications.FirstOrDefault(n => n.Id == id) ?? throw Fail(404, "no notification " + id);
        }
    }
}
