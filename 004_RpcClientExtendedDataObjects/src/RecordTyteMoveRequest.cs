using Newtonsoft.Json;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Moves a record to another vault, where it gets a new UUID and a payload encrypted with the
    /// new vault's key.
    /// </summary>
    public class RecordTyteMoveRequest
    {
        [JsonProperty("record_uuid")]
        public string RecordUUID { get; set; }

        [JsonProperty("vault_uuid")]
        public string VaultUUID { get; set; }

        [JsonProperty("new_record_uuid")]
        public string NewRecordUUID { get; set; }

        [JsonProperty("new_vault_uuid")]
        public string NewVaultUUID { get; set; }

        [JsonProperty("payload")]
        public string Payload { get; set; }
    }
}
