// Stand-in for the maker's backend: the data of the services API (keychains, key pairs, vaults, records,
// invites, families, notifications), in memory, and the record templates, crypto params, breaches and
// release it ships in Data/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Passwarden.Stubs.Server
{
    public class KeyChain
    {
        public Account Owner;
        public string Uuid;
        /// <summary>Revisions in the wire form: revision_uuid, replaced_uuid, client_salt, encrypted_key, enc/sign_key_pair.</summary>
        public JObject Current;
        public List<JObject> Old = new List<JObject>();
    }

    public class KeyPair
    {
        public Account Owner;
        /// <summary>The wire form: keypair_uuid, keychain_uuid, keychain_revision_uuid, client_salt, ... type_id.</summary>
        public JObject Json;
        public string Uuid
        {
            get { return (string)Json["keypair_uuid"]; }
        }
    }

    /// <summary>One account's way into a vault: the vault key encrypted for one of its key pairs.</summary>
    public class Access
    {
        public Account Account;
        public string KeyPair, Key, Metadata;
        public ulong Mask;
    }

    public class Record
    {
        public string Uuid, Payload;
        public int Removed;
        public ulong Revision;
        public long Created, Updated;
    }

    public class Invite
    {
        public Vault Vault;
        public Account From;
        public int Id, Status, Sent;
        public string Email, Token, Key, KeyPair;
        public ulong Mask;
        public long Updated;
    }

    public class Vault
    {
        public string Uuid, Name;
        public Account Owner;
        public bool Personal;
        public int Removed;
        public ulong Revision;
        public long Created, Updated;
        public List<Access> Access = new List<Access>();
        public List<Record> Records = new List<Record>();
        public List<Invite> Invites = new List<Invite>();
        public IEnumerable<Account> Members
        {
            get { return Access.Select(a => a.Account).Distinct(); }
        }
    }

    public class Team
    {
        public Account Master;
        public List<Account> Members = new List<Account>();
        public List<(string Uuid, string Email)> Invites = new List<(string, string)>();
    }

    public class Notification
    {
        public int Id;
        public string Type;
        public JObject Data;
        public bool Processed;
    }

    /// <summary>The release the update check compares with: Data/release.json's; a test's call may set another.</summary>
    public class Release
    {
        public string Version, Url, WhatsNew, FileHash;
    }

    /// <summary>
    /// Every object the services API keeps. Callers hold the lock on this object. Permission bits
    /// of a vault access (the app's PermissionVaultType): 1 record create, 2 record view, 4 record
    /// trash/restore, 8 record delete, 16 record edit, 32 vault edit, 64 vault trash/restore,
    /// 128 vault delete, 256 invite, 512 change permissions, 1024 remove partners; 2047 = owner.
    /// </summary>
    public class DataStore
    {
        public const ulong RecordCreate = 1, RecordView = 2, RecordTrash = 4, RecordDelete = 8, RecordEdit = 16, VaultEdit = 32,
            VaultTrash = 64, VaultDelete = 128, VaultInvite = 256, ChangePermission = 512, RemovePartner = 1024, Owner = 2047;

        private ulong revision;
        private int ids;

        public List<KeyChain> KeyChains { get; } = new List<KeyChain>();
        public List<KeyPair> KeyPairs { get; } = new List<KeyPair>();
        public Dictionary<string, Vault> Vaults { get; } = new Dictionary<string, Vault>();
        public List<Team> Teams { get; } = new List<Team>();
        /// <summary>Data/release.json: shipped at the app's own version, so that nothing is announced until it is raised.</summary>
        public Release Release { get; set; } = ShippedRelease();

        /// <summary>Data/ui-types.json: {"version", "record_types": [templates]}, template id = RecordInnerType number.</summary>
        public JObject UiTypes { get; } = Load("ui-types.json");
        /// <summary>Data/crypto-params.json: the Argon2id costs the app's crypto module reads (setPreferredParams).</summary>
        public JObject CryptoParams { get; } = Load("crypto-params.json");

        public int FreeDevicesLimit { get; set; } = 2;
        public int FreeImportLimit { get; set; } = 100;
        public int PaidImportLimit { get; set; } = 100000;

        /// <summary>Data/breaches.json: the breaches CompromizedAccount lists, by email.</summary>
        public JObject Breaches { get; } = (JObject)Load("breaches.json")["accounts"];

        /// <summary>A data file without its "//" note.</summary>
        internal static JObject Load(string name)
        {
            var json = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name)));
            json.Remove("//");
            return json;
        }

        private static Release ShippedRelease()
        {
            var json = Load("release.json");
            return new Release { Version = (string)json["version"], Url = (string)json["url"], WhatsNew = (string)json["whats_new"], FileHash = (string)json["file_hash"] };
        }

        /// <summary>Every change takes the next revision id, so revision ids only grow.</summary>
        public ulong NextRevision()
        {
            return ++revision;
        }

        public int NextId()
        {
            return ++ids;
        }

        public static long Now
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }

        public Team TeamOf(Account account)
        {
            return Teams.FirstOrDefault(t => t.Master == account || t.Members.Contains(account));
        }

        /// <summary>A family member holds the plan of the family's admin.</summary>
        public Account PlanHolder(Account account)
        {
            return TeamOf(account)?.Master ?? account;
        }

        public bool IsPaid(Account account)
        {
            var holder = PlanHolder(account);
            return holder.Plan != "free" && holder.PaidUntil > DateTime.UtcNow;
        }

        /// <summary>The vaults not deleted for good: those are kept only as markers (removed 2) that a single read answers.</summary>
        public IEnumerable<Vault> LiveVaults
        {
            get { return Vaults.Values.Where(v => v.Removed != 2); }
        }

        /// <summary>Free accounts hold one vault of their own (the personal one); paid ones any number.</summary>
        public bool CanCreateVault(Account account)
        {
            return IsPaid(account) || !LiveVaults.Any(v => v.Owner == account);
        }

        /// <summary>The newest normal (type 1) key pair: the one vaults are shared to.</summary>
        public KeyPair CurrentKeyPair(Account account)
        {
            return KeyPairs.LastOrDefault(k => k.Owner == account && (int?)k.Json["type_id"] != 2);
        }

        public Vault VaultOrNull(string uuid)
        {
            return uuid != null && Vaults.TryGetValue(uuid, out var vault) ? vault : null;
        }

        public JObject VaultJson(Vault vault, Account account, bool withRecords = false, string keyPair = null)
        {
            var access = vault.Access.FirstOrDefault(a => a.Account == account && (string.IsNullOrEmpty(keyPair) || a.KeyPair == keyPair));
            return JObject.FromObject(new
            {
                vault_uuid = vault.Uuid,
                name = vault.Name,
                account_vault = access == null ? null : new
                {
                    encrypted_key = access.Key, keypair_uuid = access.KeyPair, permission_mask = access.Mask, client_metadata = access.Metadata
                },
                partners = vault.Members.Select(m => new { id = m.Id, username = m.Login, permission_mask = vault.Access.First(a => a.Account == m).Mask }),
                permission_mask = access?.Mask ?? 0,
                removed = vault.Removed,
                revision_id = vault.Revision,
                created_at = vault.Created,
                updated_at = vault.Updated,
                is_personal = vault.Personal && vault.Owner == account,
                records = withRecords ? vault.Records.Select(r => RecordJson(vault, r)) : null
            });
        }

        public static JObject RecordJson(Vault vault, Record record)
        {
            return JObject.FromObject(new
            {
                record_uuid = record.Uuid,
                vault_uuid = vault.Uuid,
                payload = record.Payload,
                revision_id = record.Revision,
                created_at = record.Created,
                updated_at = record.Updated,
                removed = record.Removed
            });
        }

        public static JObject InviteJson(Invite invite)
        {
            return JObject.FromObject(new
            {
                id = invite.Id,
                invitee_email = invite.Email,
                permission_mask = invite.Mask,
                invite_status_id = invite.Status,
                send_counter = invite.Sent,
                updated_at = invite.Updated
            });
        }
    }
}
