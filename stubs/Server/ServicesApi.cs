// Stand-in for the maker's backend: vaults, records, vault invites and partners (services API).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Security;

namespace Passwarden.Stubs.Server
{
    /// <summary>
    /// A vault is seen by the accounts with an access to it (its members), each through its own
    /// permission mask (DataStore); others get 403, an unknown vault or record 404. removed: 0 live,
    /// 1 in the trash, 2 deleted for good (then kept, with no records or invites, as a marker that
    /// a read answers, lists leave out and a write gets 410 from). Sharing: the owner invites an
    /// email (status 1 while that account has no key pair, 2 once it has one), connects the vault
    /// key encrypted for the invitee's key pair (status 3; the invitee gets invite.confirmation with
    /// the token), and the invitee confirms with the token and becomes a partner.
    /// </summary>
    public class ServicesApi : Api
    {
        private readonly AccountStore accounts;

        public ServicesApi(DataStore data, EventStream events, Routes routes, AccountStore accounts) : base(data, events)
        {
            this.accounts = accounts;
            routes.Add("GET", S + "vaults", c =>
            {
                var keyPair = string.IsNullOrEmpty(c.Query["keypair_uuid"]) ? SignedBy(c) : c.Query["keypair_uuid"];
                return data.LiveVaults
                    .Where(v => v.Access.Any(a => a.Account == c.Me && (keyPair == null || a.KeyPair == keyPair)))
                    .Select(v => data.VaultJson(v, c.Me, c.Query["with_records"] == "1", keyPair));
            });
            routes.Add("GET", S + "vaults/*", c => data.VaultJson(Vault(c, c.Args[0], 0, true), c.Me, c.Query["with_records"] == "1", SignedBy(c)));
            routes.Add("POST", S + "vaults", c => data.VaultOrNull(Need(c.Body, "vault_uuid")) == null
                ? EditVault(c, (string)c.Body["vault_uuid"]) : throw Fail(409, "the vault exists"));
            routes.Add("PUT", S + "vaults/*", c => EditVault(c, c.Args[0]));
            routes.Add("PATCH", S + "vaults/*", c => SetRemoved(c, c.Args[0], c.Body));
            routes.Add("POST", S + "vaults/*/leave", Leave);
            routes.Add("POST", S + "vaults/own-keypairs", c => Each(c.Body, i => ConnectOwnKeyPair(c, i)).All(i => i.Type == JTokenType.Boolean));
            routes.Add("POST", S + "vaults/*/partners", Connect);
            routes.Add("PATCH", S + "vaults/*/partners/*", c => Partner(c, true));
            routes.Add("DELETE", S + "vaults/*/partners/*", c => Partner(c, false));

            routes.Add("GET", S + "vaults/*/records", Records);
            routes.Add("GET", S + "vaults/*/records/*", c =>
            {
                var vault = Vault(c, c.Args[0], DataStore.RecordView);
                return DataStore.RecordJson(vault, Record(vault, c.Args[1]));
            });
            routes.Add("PUT", S + "vaults/*/records/*", c => Changes(c, (vault, changes) =>
            {
                c.Body["record_uuid"] = c.Args[1];
                return EditRecord(c, vault, c.Body, changes);
            }));
            routes.Add("PUT", S + "vaults/*/records", c => Changes(c, (vault, changes) => Each(c.Body, i => EditRecord(c, vault, i, changes))));
            routes.Add("PATCH", S + "vaults/*/records/*", c => Changes(c, (vault, changes) => SetRemoved(c, vault, c.Args[1], c.Body, changes)));
            routes.Add("PATCH", S + "vaults/*/records", c => Changes(c, (vault, changes) =>
                Each(c.Body, i => SetRemoved(c, vault, Need(i, "record_uuid"), i, changes))));
            routes.Add("POST", S + "records/move", Move);

            routes.Add("GET", S + "vaults/*/invites", c => Vault(c, c.Args[0], DataStore.VaultInvite).Invites.Select(DataStore.InviteJson));
            routes.Add("POST", S + "vaults/*/invites", c => Each(c.Body, i => AddInvite(c, Vault(c, c.Args[0], DataStore.VaultInvite), i)));
            routes.Add("PATCH", S + "vaults/*/invites/*", c =>
            {
                var invite = Invite(c, DataStore.ChangePermission);
                invite.Mask = Mask(c, invite.Vault, c.Body);
                return DataStore.InviteJson(invite);
            });
            routes.Add("POST", S + "vaults/*/invites/*/resend", Resend);
            routes.Add("DELETE", S + "vaults/*/invites/*", c =>
            {
                var invite = Invite(c, DataStore.VaultInvite);
                invite.Vault.Invites.Remove(invite);
                events.Send(Invitee(invite), "invite.removed", new { vault_uuid = invite.Vault.Uuid });
                return true;
            });
            routes.Add("GET", S + "invites/*/public-key", c =>
            {
                var invite = data.Vaults.Values.SelectMany(v => v.Invites).FirstOrDefault(i => i.Id.ToString() == c.Args[0])
                    ?? throw Fail(404, "no invite " + c.Args[0]);
                Vault(c, invite.Vault.Uuid, DataStore.VaultInvite);
                var keyPair = Invitee(invite).Select(data.CurrentKeyPair).FirstOrDefault(k => k != null)
                    ?? throw Fail(404, "the invitee has no key pair yet");
                return new { uuid = keyPair.Uuid, public_key = keyPair.Json["enc_key_pair"]?["public_key"] };
            });
            routes.Add("POST", S + "invites/confirm", c => Answer(c, true));
            routes.Add("POST", S + "invites/decline", c => Answer(c, false));
        }

        /// <summary>
        /// The vault, when the caller is a member whose mask holds every bit of right; a vault
        /// deleted for good only when it is read.
        /// </summary>
        private Vault Vault(Call c, string uuid, ulong right, bool read = false)
        {
            var vault = data.VaultOrNull(uuid) ?? throw Fail(404, "no vault " + uuid);
            var access = vault.Access.FirstOrDefault(a => a.Account == c.Me) ?? throw Fail(403, "not a member of vault " + uuid);
            if (vault.Removed == 2 && !read)
            {
                throw Fail(410, "vault " + uuid + " is deleted for good");
            }
            return (access.Mask & right) == right ? vault : throw Fail(403, "no right to do this in vault " + uuid);
        }

        /// <summary>
        /// The caller's key pair whose sign key verifies X-PW-SIGN, the access token signed by the
        /// service key pair the app opened; else the one the session's signature last named, as the
        /// app does not always sign again after a refresh; null when none ever did.
        /// </summary>
        private string SignedBy(Call c)
        {
            var signature = c.Headers["X-PW-SIGN"];
            var signer = signature == null ? null : data.KeyPairs
                .FirstOrDefault(k => k.Owner == c.Me && Verifies((string)k.Json["sign_key_pair"]?["public_key"], c.Session.AccessToken, signature))?.Uuid;
            return c.Session.KeyPair = signer ?? c.Session.KeyPair;
        }

        /// <summary>The app's signature: base64 DER ECDSA over SHA-512, the key base64 DER SubjectPublicKeyInfo.</summary>
        private static bool Verifies(string publicKey, string text, string signature)
        {
            try
            {
                var verifier = SignerUtilities.GetSigner("SHA-512withECDSA");
                verifier.Init(false, PublicKeyFactory.CreateKey(System.Convert.FromBase64String(publicKey)));
                var bytes = Encoding.UTF8.GetBytes(text);
                verifier.BlockUpdate(bytes, 0, bytes.Length);
                return verifier.VerifySignature(System.Convert.FromBase64String(signature));
            }
            catch (System.Exception)
            {
                // Not a key, or not a signature.
                return false;
            }
        }

        private static ulong MaskOf(Vault vault, Account account)
        {
            return vault.Access.First(a => a.Account == account).Mask;
        }

        /// <summary>A mask given to someone else holds only rights the caller has.</summary>
        private static ulong Mask(Call c, Vault vault, JToken body)
        {
            var mask = (ulong?)body["permission_mask"] ?? throw Fail(400, "permission_mask is missing");
            return (mask & ~MaskOf(vault, c.Me)) == 0 && mask != 0 ? mask : throw Fail(403, "permission_mask is empty or holds rights the caller lacks");
        }

        /// <summary>A vault's revision moves with every change to it or to its records: the client's merge takes a vault whose revision grew.</summary>
        private void Touch(Vault vault)
        {
            vault.Revision = data.NextRevision();
            vault.Updated = DataStore.Now;
        }

        /// <summary>
        /// Creates the vault (owner mask, the caller's access through one of its key pairs) when new,
        /// else renames it; "records" in the body are not read.
        /// </summary>
        private object EditVault(Call c, string uuid)
        {
            var vault = data.VaultOrNull(uuid);
            var created = vault == null;
            if (created)
            {
                if (!data.CanCreateVault(c.Me))
                {
                    throw Fail(403, "the free plan holds one vault");
                }
                var keyPair = (string)c.Body["account_vault"]?["keypair_uuid"];
                if (!data.KeyPairs.Any(k => k.Owner == c.Me && k.Uuid == keyPair))
                {
                    throw Fail(400, "account_vault.keypair_uuid is not a key pair of the caller");
                }
                vault = new Vault { Uuid = uuid, Owner = c.Me, Personal = (bool?)c.Body["is_personal"] ?? false, Created = DataStore.Now };
                vault.Access.Add(new Access
                {
                    Account = c.Me, KeyPair = keyPair, Key = Need(c.Body["account_vault"], "encrypted_key"),
                    Metadata = (string)c.Body["account_vault"]["client_metadata"], Mask = DataStore.Owner
                });
                data.Vaults[uuid] = vault;
            }
            else
            {
                Vault(c, uuid, DataStore.VaultEdit);
            }
            vault.Name = (string)c.Body["name"] ?? vault.Name;
            Touch(vault);
            if (created)
            {
                events.Send(c.Me, "vault.created", new { vault_uuid = uuid }, c.Session);
            }
            else
            {
                events.Send(vault.Members, "vault.updated", new { vault_uuid = uuid, revision_id = vault.Revision }, c.Session);
            }
            return data.VaultJson(vault, c.Me);
        }

        private object SetRemoved(Call c, string uuid, JToken body)
        {
            var removed = Removed(body);
            var vault = Vault(c, uuid, removed == 2 ? DataStore.VaultDelete : DataStore.VaultTrash);
            vault.Removed = removed;
            Touch(vault);
            if (removed == 2)
            {
                vault.Records.Clear();
                vault.Invites.Clear();
            }
            var type = removed == 0 ? "vault.restored" : removed == 1 ? "vault.deleted.soft" : "vault.deleted.hard";
            events.Send(vault.Members, type, new { vault_uuid = uuid, revision_id = vault.Revision, username = c.Me.Login }, c.Session);
            return data.VaultJson(vault, c.Me);
        }

        private static int Removed(JToken body)
        {
            return (int?)body["removed"] is int removed && removed >= 0 && removed <= 2 ? removed : throw Fail(400, "removed is 0, 1 or 2");
        }

        /// <summary>A partner leaves; the owner cannot.</summary>
        private object Leave(Call c)
        {
            var vault = Vault(c, c.Args[0], 0);
            if (vault.Owner == c.Me)
            {
                throw Fail(409, "the owner cannot leave the vault");
            }
            vault.Access.RemoveAll(a => a.Account == c.Me);
            Touch(vault);
            events.Send(vault.Members, "vault.leave", new { username = c.Me.Login, vault_uuid = vault.Uuid });
            events.Send(c.Me, "vault.left", new { vault_uuid = vault.Uuid, username = c.Me.Login }, c.Session);
            return true;
        }

        /// <summary>Gives the caller a second access to a vault through another of its key pairs (paranoid mode).</summary>
        private object ConnectOwnKeyPair(Call c, JToken item)
        {
            var vault = Vault(c, Need(item, "vault_uuid"), 0);
            var access = item["new_account_vault"];
            var keyPair = (string)access?["keypair_uuid"];
            if (!data.KeyPairs.Any(k => k.Owner == c.Me && k.Uuid == keyPair))
            {
                throw Fail(400, "new_account_vault.keypair_uuid is not a key pair of the caller");
            }
            var mask = ((ulong?)access["permission_mask"] ?? 0) & MaskOf(vault, c.Me);
            vault.Access.RemoveAll(a => a.Account == c.Me && a.KeyPair == keyPair);
            vault.Access.Add(new Access
            {
                Account = c.Me, KeyPair = keyPair, Key = Need(access, "encrypted_key"), Metadata = (string)access["client_metadata"], Mask = mask
            });
            return true;
        }

        /// <summary>The inviter hands over the vault key encrypted for the invitee's key pair: status 3.</summary>
        private object Connect(Call c)
        {
            var vault = Vault(c, c.Args[0], DataStore.VaultInvite);
            var invite = vault.Invites.FirstOrDefault(i => i.Id == (int?)c.Body["invite_id"]) ?? throw Fail(404, "no invite " + c.Body["invite_id"]);
            var keyPair = (string)c.Body["keypair_id"];
            if (!Invitee(invite).Any(a => data.KeyPairs.Any(k => k.Owner == a && k.Uuid == keyPair)))
            {
                throw Fail(409, "keypair_id is not a key pair of the invitee");
            }
            invite.Key = Need(c.Body, "encrypted_key");
            invite.KeyPair = keyPair;
            invite.Status = 3;
            invite.Updated = DataStore.Now;
            Notify(invite);
            return data.VaultJson(vault, c.Me);
        }

        /// <summary>Changes a partner's mask or removes the partner; the owner's access stays.</summary>
        private object Partner(Call c, bool change)
        {
            var vault = Vault(c, c.Args[0], change ? DataStore.ChangePermission : DataStore.RemovePartner);
            var partner = vault.Members.FirstOrDefault(m => m.Id.ToString() == c.Args[1]) ?? throw Fail(404, "no partner " + c.Args[1]);
            if (partner == vault.Owner)
            {
                throw Fail(403, "the owner's access stays");
            }
            var mask = change ? Mask(c, vault, c.Body) : 0;
            var members = vault.Members.ToList();
            if (change)
            {
                vault.Access.Where(a => a.Account == partner).ToList().ForEach(a => a.Mask = mask);
            }
            else
            {
                vault.Access.RemoveAll(a => a.Account == partner);
            }
            Touch(vault);
            events.Send(members, change ? "partner.updated" : "partner.removed", new { vault_uuid = vault.Uuid, user_id = partner.Id }, c.Session);
            return data.VaultJson(vault, c.Me);
        }

        private object Records(Call c)
        {
            var vault = Vault(c, c.Args[0], DataStore.RecordView);
            int offset = 0, limit = int.MaxValue;
            if (c.Query["offset"] != null && !int.TryParse(c.Query["offset"], out offset) || offset < 0
                || c.Query["limit"] != null && !int.TryParse(c.Query["limit"], out limit) || limit < 0)
            {
                throw Fail(400, "limit and offset are numbers from 0");
            }
            return vault.Records.Skip(offset).Take(limit).Select(r => DataStore.RecordJson(vault, r));
        }

        private static Record Record(Vault vault, string uuid)
        {
            return vault.Records.FirstOrDefault(r => r.Uuid == uuid) ?? throw Fail(404, "no record " + uuid);
        }

        /// <summary>Creates (create right) or updates (edit right) one record.</summary>
        private JObject EditRecord(Call c, Vault vault, JToken item, RecordEvents changes)
        {
            var uuid = Need(item, "record_uuid");
            var record = vault.Records.FirstOrDefault(r => r.Uuid == uuid);
            Vault(c, vault.Uuid, record == null ? DataStore.RecordCreate : DataStore.RecordEdit);
            var payload = Need(item, "payload");
            var created = record == null;
            if (created)
            {
                vault.Records.Add(record = new Record { Uuid = uuid, Created = DataStore.Now });
            }
            record.Payload = payload;
            record.Revision = data.NextRevision();
            record.Updated = DataStore.Now;
            Touch(vault);
            changes.Add(vault, "records.batch.updated", created ? "created" : "updated", record);
            return DataStore.RecordJson(vault, record);
        }

        private JObject SetRemoved(Call c, Vault vault, string uuid, JToken body, RecordEvents changes)
        {
            var removed = Removed(body);
            Vault(c, vault.Uuid, removed == 2 ? DataStore.RecordDelete : DataStore.RecordTrash);
            var record = Record(vault, uuid);
            record.Removed = removed;
            record.Revision = data.NextRevision();
            record.Updated = DataStore.Now;
            Touch(vault);
            if (removed == 2)
            {
                vault.Records.Remove(record);
            }
            changes.Add(vault, removed == 0 ? "records.restored" : removed == 1 ? "records.deleted.soft" : "records.deleted.hard", null, record);
            return DataStore.RecordJson(vault, record);
        }

        /// <summary>A move makes the record anew in the target vault and deletes it from the source.</summary>
        private object Move(Call c)
        {
            var changes = new RecordEvents();
            var reply = Each(c.Body, item =>
            {
                var from = Vault(c, Need(item, "vault_uuid"), DataStore.RecordDelete);
                var to = Vault(c, Need(item, "new_vault_uuid"), DataStore.RecordCreate);
                var record = Record(from, Need(item, "record_uuid"));
                if (to.Records.Any(r => r.Uuid == Need(item, "new_record_uuid")))
                {
                    throw Fail(409, "record " + item["new_record_uuid"] + " exists");
                }
                var moved = EditRecord(c, to, new JObject { ["record_uuid"] = item["new_record_uuid"], ["payload"] = item["payload"] }, changes);
                SetRemoved(c, from, record.Uuid, new JObject { ["removed"] = 2 }, changes);
                return moved;
            });
            changes.Send(events, c.Session);
            return reply;
        }

        private object Changes(Call c, System.Func<Vault, RecordEvents, object> change)
        {
            var changes = new RecordEvents();
            var reply = change(Vault(c, c.Args[0], 0), changes);
            changes.Send(events, c.Session);
            return reply;
        }

        private object AddInvite(Call c, Vault vault, JToken item)
        {
            var email = Need(item, "invitee_email");
            if (!email.Contains("@"))
            {
                throw Fail(400, "invitee_email is not an email address");
            }
            if (vault.Members.Any(m => SameEmail(m.Login, email)) || vault.Invites.Any(i => SameEmail(i.Email, email)))
            {
                throw Fail(1022, email + " is invited already");
            }
            var invitee = accounts.Find(email);
            var invite = new Invite
            {
                Vault = vault, From = c.Me, Id = data.NextId(), Email = email, Mask = Mask(c, vault, item), Sent = 1, Updated = DataStore.Now,
                Status = invitee != null && data.CurrentKeyPair(invitee) != null ? 2 : 1, Token = System.Guid.NewGuid().ToString("N")
            };
            vault.Invites.Add(invite);
            Notify(invite);
            return DataStore.InviteJson(invite);
        }

        private object Resend(Call c)
        {
            var invite = Invite(c, DataStore.VaultInvite);
            if (invite.Sent >= 5)
            {
                throw Fail(403, "an invite is sent at most 5 times");
            }
            invite.Sent++;
            invite.Updated = DataStore.Now;
            Notify(invite);
            return DataStore.InviteJson(invite);
        }

        /// <summary>The invitee hears of the invite: with the token once the vault key is there (status 3).</summary>
        private void Notify(Invite invite)
        {
            if (invite.Status == 3)
            {
                events.Send(Invitee(invite), "invite.confirmation", new { username = invite.From.Login, confirmtoken = invite.Token, vault_uuid = invite.Vault.Uuid });
            }
            else
            {
                events.Send(Invitee(invite), "has.new.invite", new { vault_uuid = invite.Vault.Uuid, username = invite.From.Login });
            }
        }

        private IEnumerable<Account> Invitee(Invite invite)
        {
            return accounts.Find(invite.Email) is Account a ? new[] { a } : new Account[0];
        }

        private Invite Invite(Call c, ulong right)
        {
            return Vault(c, c.Args[0], right).Invites.FirstOrDefault(i => i.Id.ToString() == c.Args[1]) ?? throw Fail(404, "no invite " + c.Args[1]);
        }

        /// <summary>The invitee confirms (becomes a partner with the key handed over) or declines.</summary>
        private object Answer(Call c, bool confirm)
        {
            var token = Need(c.Body, "token");
            var invite = data.Vaults.Values.SelectMany(v => v.Invites).FirstOrDefault(i => i.Token == token && SameEmail(c.Me.Login, i.Email))
                ?? throw Fail(404, "no invite with this token");
            var vault = invite.Vault;
            if (confirm && invite.Status != 3)
            {
                throw Fail(409, "the vault key is not shared yet");
            }
            vault.Invites.Remove(invite);
            if (confirm)
            {
                vault.Access.Add(new Access { Account = c.Me, KeyPair = invite.KeyPair, Key = invite.Key, Mask = invite.Mask });
                Touch(vault);
            }
            var answer = confirm ? "invite.confirmed" : "invite.declined";
            events.Send(vault.Members.Where(m => m != c.Me), answer, new { username = c.Me.Login, vault_uuid = vault.Uuid });
            events.Send(c.Me, answer + ".me", new { username = c.Me.Login, vault_uuid = vault.Uuid }, c.Session);
            return confirm ? data.VaultJson(vault, c.Me) : (object)true;
        }

        /// <summary>Record events of one call, one event per vault and kind, sent when the call is done.</summary>
        private class RecordEvents
        {
            private readonly Dictionary<(Vault, string), JObject> events = new Dictionary<(Vault, string), JObject>();

            public void Add(Vault vault, string type, string group, Record record)
            {
                if (!events.TryGetValue((vault, type), out var data))
                {
                    events[(vault, type)] = data = new JObject
                    {
                        ["vault_uuid"] = vault.Uuid,
                        ["records_uuid_list"] = group == null ? new JArray() : (JToken)new JObject { ["created"] = new JArray(), ["updated"] = new JArray() }
                    };
                }
                var list = group == null ? data["records_uuid_list"] : data["records_uuid_list"][group];
                ((JArray)list).Add(new JObject { ["uuid"] = record.Uuid, ["revision_id"] = record.Revision });
            }

            public void Send(EventStream stream, Session actor)
            {
                foreach (var e in events)
                {
                    stream.Send(e.Key.Item1.Members, e.Key.Item2, e.Value, actor);
                }
            }
        }
    }
}
