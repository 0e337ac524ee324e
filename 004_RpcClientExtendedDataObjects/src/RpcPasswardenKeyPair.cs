using Newtonsoft.Json;
using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// A service key pair of the account, bound to one keychain revision. Also sent to create one.
    /// </summary>
    public class RpcPasswardenKeyPair : ResponseBase
    {
        [JsonProperty("keypair_uuid")]
        public string KeypairUUID { get; set; }

        [JsonProperty("keychain_uuid")]
        public string KeychainUUID { get; set; }

        [JsonProperty("keychain_revision_uuid")]
        public string KeychainRevisionUUID { get; set; }

        [JsonProperty("client_salt")]
        public string ClientSalt { get; set; }

        [JsonProperty("client_metadata")]
        public string ClientMetadata { get; set; }

        [JsonProperty("encrypted_key")]
        public string EncryptedKey { get; set; }

        [JsonProperty("enc_key_pair")]
        public RpcKeyPair EncKeyPair { get; set; }

        [JsonProperty("sign_key_pair")]
        public RpcKeyPair SignKeyPair { get; set; }

        /// <summary>
        /// 1 normal, 2 paranoid.
        /// </summary>
        [JsonProperty("type_id")]
        public int TypeId { get; set; }
    }
}
