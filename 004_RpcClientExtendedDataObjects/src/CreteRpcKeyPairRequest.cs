using Newtonsoft.Json;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Request body that creates a keychain.
    /// </summary>
    public class CreteRpcKeyPairRequest
    {
        [JsonProperty("metadata")]
        public string Metadata { get; set; }

        [JsonProperty("client_salt")]
        public string ClientSalt { get; set; }

        [JsonProperty("revision_uuid")]
        public string RevisionUUID { get; set; }

        [JsonProperty("keychain_uuid")]
        public string KeychainUUID { get; set; }

        [JsonProperty("enc_key_pair")]
        public RpcKeyPair EncKeyPair { get; set; }

        [JsonProperty("sign_key_pair")]
        public RpcKeyPair SignKeyPair { get; set; }

        /// <summary>
        /// 1 normal, 2 paranoid.
        /// </summary>
        [JsonProperty("usage_type")]
        public int UsageType { get; set; }
    }
}
