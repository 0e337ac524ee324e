using Newtonsoft.Json;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Request body that re-binds a service key pair, for example to a new keychain revision.
    /// </summary>
    public class RpcPasswardenKeyPairEdit
    {
        [JsonProperty("encrypted_key")]
        public string EncryptedKey { get; set; }

        [JsonProperty("keychain_revision_uuid")]
        public string KeychainRevisionUUID { get; set; }

        [JsonProperty("enc_key_pair")]
        public RpcKeyPair EncKeyPair { get; set; }

        [JsonProperty("sign_key_pair")]
        public RpcKeyPair SignKeyPair { get; set; }

        [JsonProperty("client_salt")]
        public string ClientSalt { get; set; }

        [JsonProperty("client_metadata")]
        public string ClientMetadata { get; set; }
    }
}
