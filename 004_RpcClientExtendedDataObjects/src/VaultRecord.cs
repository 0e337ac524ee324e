using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// A record as the server stores it: ids, revision, times and the encrypted payload.
    /// </summary>
    public class VaultRecord : ResponseBase, CustomDeepClonable
    {
        [JsonProperty("record_uuid")]
        public string RecordUUID { get; set; }

        [JsonProperty("vault_uuid")]
        public string VaultUUID { get; set; }

        /// <summary>
        /// Record JSON encrypted with the vault key.
        /// </summary>
        [JsonProperty("payload")]
        public string PayLoad { get; set; }

        [JsonProperty("revision_id")]
        public ulong RevisionID { get; set; }

        /// <summary>
        /// Unix seconds; 0 while the record has never reached the server.
        /// </summary>
        [JsonProperty("created_at")]
        public ulong CreatedAtUnix { get; set; }

        [JsonProperty("updated_at")]
        public ulong UpdatedAtUnix { get; set; }

        /// <summary>
        /// 0 live, 1 soft-deleted, 2 hard-deleted.
        /// </summary>
        [JsonProperty("removed")]
        public int Removed { get; set; }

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

        /// <summary>
        /// Tags read from the decrypted payload; client-only.
        /// </summary>
        [JsonIgnore]
        public List<TagsModelRpc> RecordTagsList { get; set; }

        /// <summary>
        /// Takes the server fields of source into this record; a null string in source keeps the
        /// current value. The client flags and tags stay.
        /// </summary>
        public void MemberClone(VaultRecord source)
        {
            if (source == null || ReferenceEquals(source, this))
            {
                return;
            }

            RecordUUID = source.RecordUUID ?? RecordUUID;
            VaultUUID = source.VaultUUID ?? VaultUUID;
            PayLoad = source.PayLoad ?? PayLoad;
            RevisionID = source.RevisionID;
            CreatedAtUnix = source.CreatedAtUnix;
            UpdatedAtUnix = source.UpdatedAtUnix;
            Removed = source.Removed;
        }

        void CustomDeepClonable.MemberClone(CustomDeepClonable clonable)
        {
            MemberClone(clonable as VaultRecord);
        }

        /// <summary>
        /// The payload stays encrypted here, so nothing is decrypted.
        /// </summary>
        void CustomDeepClonable.MemberClone(CustomDeepClonable clonable, Func<string, string, string> cryptoDelegate)
        {
            MemberClone(clonable as VaultRecord);
        }
    }
}
