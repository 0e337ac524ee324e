// Stand-in for the maker's backend: keychains (keychain API) and service key pairs (services API).
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Passwarden.Stubs.Server
{
    /// <summary>
    /// Keys are made and encrypted by the client; the server keeps the blobs per account, ties each
    /// key pair to its keychain's current revision and hands them back.
    /// </summary>
    public class KeychainApi : Api
    {
        public KeychainApi(DataStore data, EventStream events, Routes routes) : base(data, events)
        {
            routes.Add("GET", K + "keychains", c => data.KeyChains.Where(k => k.Owner == c.Me).Select(Json));
            routes.Add("POST", K + "keychains", Create);
            routes.Add("PUT", K + "keychains/*", Edit);
            routes.Add("POST", K + "keychains/*/usage", c =>
            {
                var keychain = Mine(c, c.Args[0]);
                var revision = Need(c.Body, "revision_uuid");
                return keychain.Old.Append(keychain.Current).Any(r => (string)r["revision_uuid"] == revision) ? true : throw Fail(404, "no revision " + revision);
            });
            routes.Add("DELETE", K + "keychains/*/revisions/*", c =>
            {
                var keychain = Mine(c, c.Args[0]);
                if ((string)keychain.Current["revision_uuid"] == c.Args[1])
                {
                    throw Fail(409, "the current revision stays");
                }
                return keychain.Old.RemoveAll(r => (string)r["revision_uuid"] == c.Args[1]) > 0 ? true : throw Fail(404, "no revision " + c.Args[1]);
            });
            routes.Add("POST", S + "keypairs", CreateKeyPair);
            routes.Add("PUT", S + "keychains/*/keypair", EditKeyPair);
        }

        private object Create(Call c)
        {
            var uuid = Need(c.Body, "keychain_uuid");
            Need(c.Body, "revision_uuid");
            if (data.KeyChains.Any(k => k.Uuid == uuid))
            {
                throw Fail(409, "keychain " + uuid + " exists");
            }
            var keychain = new KeyChain { Owner = c.Me, Uuid = uuid, Current = Revision(c.Body) };
            data.KeyChains.Add(keychain);
            return Json(keychain);
        }

        /// <summary>
        /// A new revision (password change) replaces the current one named by parent_uuid; the old
        /// one keeps the encrypted_key sent (its key under the new revision). The account's other
        /// sessions get keychain.updated.
        /// </summary>
        private object Edit(Call c)
        {
            var keychain = Mine(c, c.Args[0]);
            if (Need(c.Body, "parent_uuid") != (string)keychain.Current["revision_uuid"])
            {
                throw Fail(409, "parent_uuid is not the current revision");
            }
            var next = Revision(c.Body);
            Need(c.Body, "revision_uuid");
            keychain.Current["replaced_uuid"] = next["revision_uuid"];
            keychain.Current["encrypted_key"] = c.Body["encrypted_key"];
            keychain.Old.Add(keychain.Current);
            next["encrypted_key"] = null;
            keychain.Current = next;
            events.Send(c.Me, "keychain.updated", new { keychain_uuid = keychain.Uuid }, c.Session);
            return Json(keychain);
        }

        /// <summary>
        /// A key pair belongs to a keychain of the caller and its current revision. Vault invites to
        /// the caller that waited for a key pair (status 1) can now be shared: status 2, and each
        /// inviter gets invite.updated.
        /// </summary>
        private object CreateKeyPair(Call c)
        {
            var uuid = Need(c.Body, "keypair_uuid");
            if (data.KeyPairs.Any(k => k.Uuid == uuid))
            {
                throw Fail(409, "key pair " + uuid + " exists");
            }
            var keychain = Mine(c, Need(c.Body, "keychain_uuid"));
            CheckRevision(keychain, c.Body);
            var keyPair = new KeyPair { Owner = c.Me, Json = Pick(c.Body, "keypair_uuid", "keychain_uuid", "type_id") };
            keyPair.Json.Merge(KeyFields(c.Body));
            keyPair.Json["type_id"] = (int?)c.Body["type_id"] ?? 1;
            data.KeyPairs.Add(keyPair);
            foreach (var invite in data.Vaults.Values.SelectMany(v => v.Invites).Where(i => i.Status == 1 && SameEmail(c.Me.Login, i.Email)).ToList())
            {
                invite.Status = 2;
                events.Send(invite.From, "invite.updated", new { invite_id = invite.Id, vault_uuid = invite.Vault.Uuid });
            }
            return keyPair.Json;
        }

        /// <summary>Re-binds the caller's key pair of the keychain to its current revision (after a password change).</summary>
        private object EditKeyPair(Call c)
        {
            var keychain = Mine(c, c.Args[0]);
            var keyPair = data.KeyPairs.LastOrDefault(k => k.Owner == c.Me && (string)k.Json["keychain_uuid"] == keychain.Uuid)
                ?? throw Fail(404, "no key pair of keychain " + keychain.Uuid);
            CheckRevision(keychain, c.Body);
            keyPair.Json.Merge(KeyFields(c.Body));
            events.Send(c.Me, "keypair.updated", new { keypair_uuid = keyPair.Uuid }, c.Session);
            return keyPair.Json;
        }

        private KeyChain Mine(Call c, string uuid)
        {
            return data.KeyChains.FirstOrDefault(k => k.Uuid == uuid && k.Owner == c.Me) ?? throw Fail(404, "no keychain " + uuid);
        }

        private static void CheckRevision(KeyChain keychain, JToken body)
        {
            if ((string)body["keychain_revision_uuid"] != (string)keychain.Current["revision_uuid"])
            {
                throw Fail(409, "keychain_revision_uuid is not the keychain's current revision");
            }
        }

        private static JObject KeyFields(JToken body)
        {
            return Pick(body, "keychain_revision_uuid", "client_salt", "client_metadata", "encrypted_key", "enc_key_pair", "sign_key_pair");
        }

        private static JObject Revision(JToken body)
        {
            var revision = Pick(body, "revision_uuid", "client_salt", "encrypted_key", "enc_key_pair", "sign_key_pair");
            revision["replaced_uuid"] = "";
            return revision;
        }

        private static JObject Pick(JToken body, params string[] fields)
        {
            return new JObject(fields.Select(f => new JProperty(f, body[f]?.DeepClone())));
        }

        private static JObject Json(KeyChain keychain)
        {
            return new JObject
            {
                ["uuid"] = keychain.Uuid,
                ["current_key_pair"] = keychain.Current,
                ["old_key_pairs"] = new JArray(keychain.Old)
            };
        }
    }
}
