using GalaSoft.MvvmLight.Ioc;
using LiteDB;
using Newtonsoft.Json;
using Passwarden.App.AppServices.DataServices;
using Passwarden.App.Helpers.DashBoard;
using RpcClientExtended.DataObjects;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Passwarden.App.AppServices
{
    /// <summary>
    /// The offline cache: one LiteDB file per account under the app's data folder, holding the
    /// account's vaults with their records, the crypto parameters, the record templates and the
    /// dashboard's breach cache. Calls without a user act on the signed-in account.
    /// </summary>
    public class StorageService : IDisposable
    {
        private static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Passwarden");
        private const string Vaults = "vaults", Blobs = "blobs", DashBoard = "dashboard", UITypes = "UITypes";

        /// <summary>
        /// Stores what a client object holds except members that can't be read back (computed
        /// ones) or can't be stored (handlers), and the decrypted vault name. The tag lists stay,
        /// though JSON leaves them out: the app compares and reuses the stored ones.
        /// </summary>
        private static readonly BsonMapper Mapper = new BsonMapper
        {
            ResolveMember = (type, info, member) =>
            {
                if (member.Setter == null || typeof(Delegate).IsAssignableFrom(member.DataType)
                    || type == typeof(RpcVault) && member.MemberName == nameof(RpcVault.Name))
                {
                    member.FieldName = null;
                }
            }
        };

        private readonly AesEncoder encoder;
        private readonly object sync = new object();
        private LiteDatabase db;
        private string dbUser;

        public StorageService(AesEncoder encoder)
        {
            this.encoder = encoder;
        }

        public RpcVault[] LoadVaultsForUser(string user)
        {
            return Use(user, d => d.GetCollection(Vaults).FindAll().Select(Mapper.ToObject<RpcVault>).ToArray()) ?? new RpcVault[0];
        }

        /// <summary>
        /// Replaces the stored list; it is read back in this order.
        /// </summary>
        public void SaveVaultsForUser(string user, RpcVault[] vaults)
        {
            Use(user, d =>
            {
                d.GetCollection(Vaults).DeleteAll();
                foreach (var vault in vaults.Where(i => i?.VaultUUID != null))
                {
                    d.GetCollection(Vaults).Insert(Mapper.ToDocument(vault));
                }
                return true;
            });
        }

        public void SaveSingleVaultForUser(string user, RpcVault vault)
        {
            Use(user, d => Upsert(d, vault));
        }

        public void RemoveVault(RpcVault vault)
        {
            Use(null, d => d.GetCollection(Vaults).DeleteMany(Query.EQ(nameof(RpcVault.VaultUUID), vault.VaultUUID)));
        }

        /// <summary>
        /// Stores an item's current state: a vault as a whole, a record inside its vault. A record
        /// whose vault isn't stored, or a vault with no UUID yet, is left out.
        /// </summary>
        public void PerformDataUpdate(CustomDeepClonable item)
        {
            Use(null, d =>
            {
                var record = (item as RecordType)?.RpcRecord ?? item as VaultRecord;
                if (item is RpcVault vault)
                {
                    return Upsert(d, vault);
                }
                return record != null && EditVault(d, record.VaultUUID, v => v.VaultRecords = (v.VaultRecords ?? new VaultRecord[0])
                    .Where(i => i.RecordUUID != record.RecordUUID).Append(record).ToArray());
            });
        }

        public void PerformDataRemove(RecordType record)
        {
            Use(null, d => EditVault(d, record.RpcRecord.VaultUUID,
                v => v.VaultRecords = v.VaultRecords?.Where(i => i.RecordUUID != record.RecordUUID).ToArray()));
        }

        public string ReadCryptoParams(CryptoType type)
        {
            return ReadBlob(type.ToString());
        }

        public void SaveCryptoParams(string data, CryptoType type)
        {
            SaveBlob(type.ToString(), data);
        }

        public Task<UITypesSerializer> LoadUITypeSerializer()
        {
            var json = ReadBlob(UITypes);
            return Task.FromResult(json == null ? null : JsonConvert.DeserializeObject<UITypesSerializer>(json));
        }

        public Task SaveUITypesSerializer(UITypesSerializer serializer)
        {
            SaveBlob(UITypes, JsonConvert.SerializeObject(serializer));
            return Task.FromResult(true);
        }

        public DashBoardCache[] LoadDashBoardCache(string user)
        {
            return Use(user, d => d.GetCollection(DashBoard).FindAll().Select(Mapper.ToObject<DashBoardCache>).ToArray()) ?? new DashBoardCache[0];
        }

        public void SaveDashBoardCache(string user, DashBoardCache cache)
        {
            Use(user, d => d.GetCollection(DashBoard).Upsert(1, Mapper.ToDocument(cache)));
        }

        /// <summary>
        /// Encrypts with this install's key, made on first use and kept beside the caches, so the
        /// result can be decoded before anyone signs in. Empty text stays as it is.
        /// </summary>
        public string EncodeStringThroughEncoder(string text)
        {
            return string.IsNullOrEmpty(text) ? text : encoder.EncryptString(text, Keys());
        }

        public string DecodeStringThroughEncoder(string text)
        {
            return string.IsNullOrEmpty(text) ? text : encoder.DecryptString(text, Keys());
        }

        /// <summary>
        /// Deletes the cache of one account, or with no user the caches of every account; the
        /// install's key stays.
        /// </summary>
        public void ClearCache(string user = null)
        {
            lock (sync)
            {
                Close();
                if (!Directory.Exists(Folder))
                {
                    return;
                }
                // LiteDB keeps the writes not yet merged into the file in its "-log" file.
                foreach (var file in user == null ? Directory.GetFiles(Folder, "*.db") : new[] { FileFor(user), FileFor(user + "-log") })
                {
                    File.Delete(file);
                }
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                Close();
            }
        }

        private string ReadBlob(string name)
        {
            return Use(null, d => d.GetCollection(Blobs).FindById(name)?["value"].AsString);
        }

        private void SaveBlob(string name, string value)
        {
            Use(null, d => d.GetCollection(Blobs).Upsert(name, new BsonDocument { ["value"] = value }));
        }

        private static bool Upsert(LiteDatabase d, RpcVault vault)
        {
            if (vault.VaultUUID == null)
            {
                return false;
            }
            var doc = Mapper.ToDocument(vault);
            var stored = d.GetCollection(Vaults).FindOne(Query.EQ(nameof(RpcVault.VaultUUID), vault.VaultUUID));
            if (stored == null)
            {
                return d.GetCollection(Vaults).Insert(doc) != null;
            }
            doc["_id"] = stored["_id"];
            return d.GetCollection(Vaults).Update(doc);
        }

        private static bool EditVault(LiteDatabase d, string vaultUUID, Action<RpcVault> edit)
        {
            var stored = d.GetCollection(Vaults).FindOne(Query.EQ(nameof(RpcVault.VaultUUID), vaultUUID));
            if (stored == null)
            {
                return false;
            }
            var vault = Mapper.ToObject<RpcVault>(stored);
            edit(vault);
            var doc = Mapper.ToDocument(vault);
            doc["_id"] = stored["_id"];
            return d.GetCollection(Vaults).Update(doc);
        }

        /// <summary>
        /// Runs an action on the user's file, the signed-in account's when user is empty; with no
        /// account there is no file and the result is the default.
        /// </summary>
        private T Use<T>(string user, Func<LiteDatabase, T> action)
        {
            if (string.IsNullOrEmpty(user))
            {
                user = SimpleIoc.Default.GetInstance<AccountService>().Login;
            }
            if (string.IsNullOrEmpty(user))
            {
                return default(T);
            }
            lock (sync)
            {
                if (db == null || dbUser != user)
                {
                    Close();
                    Directory.CreateDirectory(Folder);
                    db = new LiteDatabase(new ConnectionString { Filename = FileFor(user), Connection = ConnectionType.Direct }, Mapper);
                    dbUser = user;
                }
                return action(db);
            }
        }

        private void Close()
        {
            db?.Dispose();
            db = null;
        }

        private static string FileFor(string user)
        {
            return Path.Combine(Folder, string.Concat(user.ToLowerInvariant().Split(Path.GetInvalidFileNameChars())) + ".db");
        }

        private string Keys()
        {
            lock (sync)
            {
                var file = Path.Combine(Folder, "encoder.key");
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(Folder);
                    File.WriteAllText(file, encoder.PrepareKeys());
                }
                return File.ReadAllText(file);
            }
        }
    }
}
