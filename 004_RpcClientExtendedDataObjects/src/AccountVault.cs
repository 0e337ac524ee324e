using Newtonsoft.Json;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// The current user's access to a vault: the vault key encrypted for one of the user's key
    /// pairs, and the permission mask.
    /// </summary>
    public class AccountVault
    {
        [JsonProperty("encrypted_key")]
        public string EcryptedKey { get; set; }

        [JsonProperty("keypair_uuid")]
        public string KeyPairUUID { get; set; }

        [JsonProperty("permission_mask")]
        public ulong PermissonMask { get; set; }

        [JsonProperty("client_metadata")]
        public string ClientMetadata { get; set; }
    }
}
