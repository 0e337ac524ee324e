using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// A vault as the server sends it, plus the decrypted name and sync state kept by the client.
    /// </summary>
    public class RpcVault : ResponseBase, StorageCapable
    {
        string name;
        ulong permissiomMask;

        /// <summary>
        /// Raised when Name changes.
        /// </summary>
        public event Action NameUpdated;

        /// <summary>
        /// Raised when PermissiomMask changes.
        /// </summary>
        public event Action PermissionUpdated;

        [JsonProperty("vault_uuid")]
        public string VaultUUID { get; set; }

        /// <summary>
        /// Name encrypted with the vault key, as sent over the wire.
        /// </summary>
        [JsonProperty("name")]
        public string RpcName { get; set; }

        /// <summary>
        /// Decrypted name; client-only.
        /// </summary>
        [JsonIgnore]
        public string Name
        {
            get { return name; }
            set
            {
                if (name == value)
                {
                    return;
                }
                name = value;
                NameUpdated?.Invoke();
            }
        }

        [JsonProperty("account_vault")]
        public AccountVault AccountVault { get; set; }

        [JsonProperty("partners")]
        public Partner[] Partners { get; set; }

        [JsonProperty("permission_mask")]
        public ulong PermissiomMask
        {
            get { return permissiomMask; }
            set
            {
                if (permissiomMask == value)
                {
                    return;
                }
                permissiomMask = value;
                PermissionUpdated?.Invoke();
            }
        }

        /// <summary>
        /// 0 live, 1 soft-deleted, 2 left or hard-deleted.
        /// </summary>
        [JsonProperty("removed")]
        public int Removed { get; set; }

        [JsonProperty("revision_id")]
        public ulong RevisionID { get; set; }

        /// <summary>
        /// Unix seconds; 0 while the vault has never reached the server.
        /// </summary>
        [JsonProperty("created_at")]
        public ulong CreatedAtUnix { get; set; }

        [JsonProperty("updated_at")]
        public ulong UpdatedAtUnix { get; set; }

        [JsonIgnore]
        public DateTime CreatedDateTime
        {
            get { return UITypesSerializer.UnixTimeStampToDateTime(CreatedAtUnix); }
        }

        [JsonIgnore]
        public DateTime UpdatedDateTime
        {
            get { return UITypesSerializer.UnixTimeStampToDateTime(UpdatedAtUnix); }
        }

        [JsonProperty("is_personal")]
        public bool IsPersonal { get; set; }

        /// <summary>
        /// Client-only; serialized because the offline cache keeps it.
        /// </summary>
        [JsonProperty("is_synced")]
        public bool IsSynced { get; set; }

        /// <summary>
        /// Client-only; serialized because the offline cache keeps it.
        /// </summary>
        [JsonProperty("stored_with_error")]
        public bool StoredWithError { get; set; }

        [JsonProperty("records")]
        public VaultRecord[] VaultRecords { get; set; }

        /// <summary>
        /// Tags of the vault's records, read from the decrypted payloads; client-only.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<TagsModelRpc> CurrentVaultTagsList { get; set; }

        [JsonIgnore]
        public Action DataUpdated { get; set; }

        /// <summary>
        /// Detaches every NameUpdated and PermissionUpdated handler.
        /// </summary>
        public void ClearEvents()
        {
            NameUpdated = null;
            PermissionUpdated = null;
        }

        /// <summary>
        /// Takes the server fields of source into this vault, raising PermissionUpdated (and
        /// NameUpdated) on change. A null reference in source (name, account vault, partners,
        /// records) keeps the current value; IsSynced, StoredWithError, tags and handlers stay.
        /// </summary>
        public void MemberClone(RpcVault source)
        {
            if (source == null || ReferenceEquals(source, this))
            {
                return;
            }

            VaultUUID = source.VaultUUID ?? VaultUUID;
            RpcName = source.RpcName ?? RpcName;
            AccountVault = source.AccountVault ?? AccountVault;
            Partners = source.Partners ?? Partners;
            VaultRecords = source.VaultRecords ?? VaultRecords;
            Removed = source.Removed;
            RevisionID = source.RevisionID;
            CreatedAtUnix = source.CreatedAtUnix;
            UpdatedAtUnix = source.UpdatedAtUnix;
            IsPersonal = source.IsPersonal;
            PermissiomMask = source.PermissiomMask;
            Name = source.Name ?? Name;
        }

        /// <summary>
        /// As MemberClone(source), then sets Name to cryptoDelegate(RpcName, VaultUUID).
        /// </summary>
        public void MemberClone(RpcVault source, Func<string, string, string> cryptoDelegate)
        {
            MemberClone(source);

            if (cryptoDelegate != null && RpcName != null)
            {
                Name = cryptoDelegate(RpcName, VaultUUID);
            }
        }

        void CustomDeepClonable.MemberClone(CustomDeepClonable clonable)
        {
            MemberClone(clonable as RpcVault);
        }

        void CustomDeepClonable.MemberClone(CustomDeepClonable clonable, Func<string, string, string> cryptoDelegate)
        {
            MemberClone(clonable as RpcVault, cryptoDelegate);
        }
    }
}
